/*
 * A borderless installer window that drives an ApplicationManager through login, server lookup and
 * file mirroring, and shows its state in labels and buttons. Main builds the form; the constructor
 * sets up log4net console and file logging, creates the manager and subscribes to its state,
 * progress and error events. Init runs once, when the form first becomes visible: it loads net.xml
 * from the base directory and starts a one-second timer whose single tick moves the manager to
 * InitErrorCheck. UpdateState and the progress handler re-run themselves on the UI thread when
 * called from another thread. The Done state saves the config, sets returnCode to 0 and closes the
 * form, which ends Application.Run so Main returns that code.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using log4net.Util;
using log4net.Filter;

using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Client.Operators;
using System.Globalization;

namespace Weldatix.Installer
{
	/// <summary>
	/// Summary description for LoadingForm.
	/// </summary>
	public class LoadingForm : BaseForm
	{
		#region delegate -------------------------------------------------------
		
		/// <summary>
		/// Lets ShowMsgBox marshal itself onto the UI thread through Invoke and hand the dialog
		/// result back to the calling thread.
		/// </summary>
		public delegate DialogResult ShowMsgBoxDelegate(
			String text, String caption, MessageBoxButtons buttons	);
		
		/// <summary>
		/// Lets UpdateState re-invoke itself on the UI thread.
		/// </summary>
		private delegate void UpdateStateHandler();

		#endregion

		#region const init  ---------------------------------------------------

		protected static ILog log = LogManager.GetLogger("LoadingForm");

		/// <summary>
		/// Process exit code returned by Main; it stays -1 unless UpdateState reaches Done, so
		/// aborting through the break button or the close label exits with -1.
		/// </summary>
		public static int returnCode = -1;
		/// <summary>
		/// Used only for the speed label, so that label always gets a comma thousands separator;
		/// the other progress labels format with the current culture.
		/// </summary>
		private static CultureInfo en_cultureInfo = CultureInfo.CreateSpecificCulture("en");

	
		#endregion

		/// <summary>
		/// Set by the constructor to the form being built.
		/// </summary>
		public static LoadingForm Singleton;

		public ApplicationManager ApplicationManager
		{
			get { return application; }
		}

		/// <summary>
		/// Shared by Init (load, and rewrite on failure), the options dialog and the Done state
		/// (save).
		/// </summary>
		public String ConfigPath 
		{
			get
			{
				return System.AppDomain.CurrentDomain.BaseDirectory + "\\net.xml";
			}
		}

		#region fields
		private System.Windows.Forms.ProgressBar progressBarTot;
		private System.ComponentModel.IContainer components = null;
		private ApplicationManager application = null;

		private System.Windows.Forms.TextBox textBoxUser; 
		private System.Windows.Forms.TextBox textBoxPwd;
		private System.Windows.Forms.Label labelSpeed;
		private System.Windows.Forms.Label labelMsg;
		private System.Windows.Forms.Button buttonLogin;
		private System.Windows.Forms.Label labelBytes;
		private System.Windows.Forms.Label labelTot;

		private System.Windows.Forms.Label labelPercent;
		
		/// <summary>
		/// Makes LoadingForm_VisibleChanged run Init only on the first show.
		/// </summary>
		private bool initialized = false;
		private bool mydisposed = false;
		private System.Windows.Forms.Button buttonOptions;
		private System.Windows.Forms.Button buttonBreake;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelClose;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Timer timer1;

		/// <summary>
		/// Static, so one pen is shared by every paint of every instance.
		/// </summary>
		private static Pen borderPen = new Pen(Color.Black);
		
		#endregion

		#region constructor
		/// <summary>
		/// Constructor; the log setup comes before the manager is created so that the manager's
		/// startup can already be logged.
		/// </summary>
		private LoadingForm(String[] args)
		{
			Singleton = this;
			InitializeComponent();
			this.labelMsg.Font	=	FontManager.Singleton.DefaultFont;

			// The previous run's log is copied to Installer.log.bak, overwriting any older backup,
			// before the file appender appends to it; copy failures are ignored.
			String fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.log");
			
			// Backup log file
			try
			{
				if(File.Exists(fileName))
					File.Copy(fileName, fileName + ".bak", true);
			}
			catch{}
			
			// Logger configuration
			ConsoleAppender logAppenderConsole = new ConsoleAppender();
			logAppenderConsole.Layout = new PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
			// Attaches the console appender to the root logger.
			BasicConfigurator.Configure(logAppenderConsole);

			try
			{
				// If the repository is not a Hierarchy, h is null and the resulting exception is
				// swallowed below, leaving console logging only.
				Hierarchy h		= LogManager.GetRepository() as Hierarchy;
				Logger rootLogger = h.Root;

				FileAppender fileAppenderLogger = new FileAppender();
				fileAppenderLogger.File			= "Installer.log";
				fileAppenderLogger.AppendToFile = true;
				fileAppenderLogger.Layout		= new PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
				
				// Opens the file; it has to be called after the properties are set and before the
				// appender is attached.
				fileAppenderLogger.ActivateOptions();
				rootLogger.AddAppender(fileAppenderLogger);
			}
			catch (Exception)
			{
			}

			log.Info("Start installer V 1.0");

			application = new ApplicationManager(args, "Synolin", this);
			// When the manager starts in Error, the event handlers are never attached; the form
			// still shows, and Init's call to UpdateState displays the error.
			if(application.State == ApplicationManagerState.Error) 
			{
				return;
			}
			this.application.PartArrived					+= new Weldatix.Net.Internet.Client.MessageClientFileMirrorHandler(application_PartArrived);
			this.application.StateChanged					+= new System.EventHandler(application_StateChanged);
			this.application.MessageClient.MessageErrorReceived	 += new Weldatix.Net.Internet.Client.MessageClientReceiveHandler(MessageClient_MessageErrorReceived);
			
			
		}
		#endregion

		#region Main function
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static int Main(String[] args)
		{
			// Has to run before the form is built, because the constructor reads
			// FontManager.Singleton.DefaultFont.
			FontManager.Singleton.Init();
			Application.Run(new LoadingForm(args));
			// Runs the window messages still pending, so the closed window leaves the X server
			// before Synolin unloads this AppDomain.
			Application.DoEvents();
			
			return returnCode;
		}
		#endregion
		
		#region Update state
		/// <summary>
		/// Maps the manager's state to the message text and button visibility; on the Done state it
		/// also saves and closes the form.
		/// </summary>
		private void UpdateState()
		{
			// Breadcrumb raised before each risky step and logged by the catch, so a log entry
			// such as "i=15 ..." shows which step threw.
			int index=0;
			if(this.InvokeRequired)
			{
				// Invoke is synchronous, so the caller waits until the UI thread has run the
				// update.
				this.Invoke(new UpdateStateHandler(UpdateState));
				return;
			}
			try
			{
				switch(application.State)
				{
				case ApplicationManagerState.InitErrorCheck:
					index = 1;
					labelMsg.Text = "Sending email. Please wait.";
					this.buttonLogin.Visible	= false;
					break;
				case ApplicationManagerState.Ready:
					index = 2;
					labelMsg.Text = "";
					this.buttonLogin.Visible	= true;
					break;
				case ApplicationManagerState.Login:
					index = 3;
					labelMsg.Text = "Connecting...";
					this.buttonLogin.Visible	= false;
					break;

				case ApplicationManagerState.GetAddress:
					index = 4;
					labelMsg.Text = "Get server Address";
					this.buttonLogin.Enabled = false;
					break;

				case ApplicationManagerState.GetDescription:
					index = 5;
					labelMsg.Text = "Update files..";
					break;
				// Without a MessageRequest, LastError is shown as is; otherwise the text depends
				// on the request's ErrorType and ErrorDescription.
				case ApplicationManagerState.Error:
					index = 6;
					if(application.MessageRequest == null)
					{
						index = 7;
						labelMsg.Text = application.LastError;
					}
					else
					{
						index = 8;
						if(application.MessageRequest.ErrorType == ErrorMessageType.ParameterMissing) 
						{
							index = 9;
							log.Error(application.MessageRequest.ErrorType + ": " + application.MessageRequest.ErrorDescription);
							index = 10;
							labelMsg.Text = "Cannot connect to server!";
							index = 11;
							application.LastErrorId = 2;
						}
						else if(application.MessageRequest.ErrorType == ErrorMessageType.InternalServerError)
						{
							index = 12;
							// A null description gets the fixed "error nr 315" text; an empty one
							// falls through below to "error nr 314".
							if(application.MessageRequest.ErrorDescription == null)
							{
								index = 13;
								log.Debug("application.MessageRequest.ErrorDescription is null");
								labelMsg.Text	= "Network error (error nr 315)";
							}
							else
							{
								index = 14;                            
								log.Error(application.MessageRequest.ErrorType + ": " + application.MessageRequest.ErrorDescription);
								index = 15;
								// Case-insensitive prefix test, so a description like "
								// System.UnauthorizedAccessException: ..." disables the
								// application and sets help id 3.
								if(application.MessageRequest.ErrorDescription.ToLower().Trim().StartsWith("system.unauthorized"))
								{
									index = 16;
									application.DistableApplication = true;
									index = 17;
									labelMsg.Text	= "Cannot write to local folder. Please check your write permission";
									index = 18;
									application.LastErrorId = 3;
								}
								else if(application.MessageRequest.ErrorDescription != null && application.MessageRequest.ErrorDescription != "")
								{
									index = 19;
									labelMsg.Text	= "Error: " + application.MessageRequest.ErrorDescription;
								}
								else
								{
									index = 20;
									labelMsg.Text	= "Network error (error nr 314)";
								}
							}
						}
						else 
						{
							index = 21;
							String msg = application.MessageRequest.ErrorDescription;
							labelMsg.Text	= application.MessageRequest.ErrorType + ": " + msg;
						}
					}
					
					// A disabled application keeps the login hidden and the credential boxes
					// locked; otherwise login is offered again for a retry.
					if(application.DistableApplication)
					{
						index = 22;
						this.buttonLogin.Visible	= false;
						this.textBoxUser.Enabled	= false;
						this.textBoxPwd.Enabled		= false;
					}
					else
					{
						index = 23;
						this.buttonLogin.Visible	= true;
						this.buttonLogin.Enabled	= true;
						this.textBoxUser.Enabled	= true;
						this.textBoxPwd.Enabled		= true;
					}

					// Ids 2 and 3 are set above; any non-zero id shows the help button, which
					// passes the id on to FormMyHelp.
					if(application.LastErrorId != 0)
						this.buttonHelp.Visible		= true;
					break;

				case ApplicationManagerState.Done:
					index = 24;
					returnCode = 0;
					labelMsg.Text	= "Ready";
					this.application.Save(ConfigPath);
					log.Debug("Synolin installation done");
					// The manager is disposed before Close, so nothing runs on it after the form
					// is gone.
					application.Dispose();
					Close();
					break;

				default:
					break;
				}
				
				// Forces a repaint so OnPaint redraws the border after the controls change.
				this.Invalidate();
			}
			catch(Exception ex1)
			{
				log.Error("i=" + index + " " + ex1.ToString());
			}
		}
		#endregion

		#region Init
		/// <summary>
		/// Fills the controls from the loaded config and the manager's images, starts the timer and
		/// shows the current state.
		/// </summary>
		public void Init()
		{
			try
			{
				// If loading or any later step throws, the catch deletes net.xml and saves the
				// manager's current settings in its place; the rest of this block, including the
				// timer start and UpdateState, is then skipped.
				application.Load(ConfigPath);
				textBoxUser.Text		= application.Login;
				// The password is never prefilled; only the login name comes from the config.
				textBoxPwd.Text			= "";
				labelMsg.Text			= "";
				progressBarTot.Visible	= false;
				labelBytes.Text			= "";
				labelPercent.Text		= "";
				labelSpeed.Text			= "";
				labelTot.Text			= "";

				// Colour overrides are applied only when an HTMLConfig is present.
				if(HTMLConfig.Singleton != null)
				{
					textBoxUser.ForeColor	= HTMLConfig.Singleton.TextColor;
					textBoxPwd.ForeColor	= HTMLConfig.Singleton.TextColor;
					labelClose.ForeColor	= HTMLConfig.Singleton.CloseXcolor;
				}

				buttonLogin.Image	= application.Images.ButtonOk;
				buttonOptions.Image	= application.Images.ButtonOptions;
				buttonBreake.Image	= application.Images.ButtonBreak;
				buttonHelp.Image	= application.Images.ButtonHelp;

				// Login, options and break all use the OK image as their background; only help has
				// its own.
				buttonLogin.BackgroundImage		= application.Images.ButtonOk;
				buttonOptions.BackgroundImage	= application.Images.ButtonOk;
				buttonBreake.BackgroundImage	= application.Images.ButtonOk;
				buttonHelp.BackgroundImage		= application.Images.ButtonHelp;

				this.BackgroundImage = application.Images.InstallerBackground;
				this.BringToFront();
				timer1.Enabled = true;
				UpdateState();
			}
			catch(Exception)
			{
				File.Delete(ConfigPath);
				application.Save(ConfigPath);
			}
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(!mydisposed) application.Dispose();
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelTot = new System.Windows.Forms.Label();
			this.progressBarTot = new System.Windows.Forms.ProgressBar();
			this.buttonOptions = new System.Windows.Forms.Button();
			this.labelMsg = new System.Windows.Forms.Label();
			this.buttonLogin = new System.Windows.Forms.Button();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.textBoxPwd = new System.Windows.Forms.TextBox();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.labelBytes = new System.Windows.Forms.Label();
			this.labelPercent = new System.Windows.Forms.Label();
			this.buttonBreake = new System.Windows.Forms.Button();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelClose = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.buttonHelp = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelTot
			// 
			this.labelTot.BackColor = System.Drawing.Color.White;
			this.labelTot.ForeColor = System.Drawing.Color.Gray;
			this.labelTot.Location = new System.Drawing.Point(496, 232);
			this.labelTot.Name = "labelTot";
			this.labelTot.Size = new System.Drawing.Size(40, 16);
			this.labelTot.TabIndex = 7;
			this.labelTot.Text = "15/27";
			this.labelTot.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// progressBarTot
			// 
			this.progressBarTot.Location = new System.Drawing.Point(416, 192);
			this.progressBarTot.Name = "progressBarTot";
			this.progressBarTot.Size = new System.Drawing.Size(120, 8);
			this.progressBarTot.TabIndex = 6;
			// 
			// buttonOptions
			// 
			this.buttonOptions.BackColor = System.Drawing.Color.White;
			this.buttonOptions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOptions.ForeColor = System.Drawing.Color.White;
			this.buttonOptions.Location = new System.Drawing.Point(1, 224);
			this.buttonOptions.Name = "buttonOptions";
			this.buttonOptions.Size = new System.Drawing.Size(80, 24);
			this.buttonOptions.TabIndex = 3;
			this.buttonOptions.UseVisualStyleBackColor = false;
			this.buttonOptions.Visible = false;
			this.buttonOptions.MouseLeave += new System.EventHandler(this.buttonOptions_MouseLeave);
			this.buttonOptions.Click += new System.EventHandler(this.button1_Click);
			this.buttonOptions.MouseEnter += new System.EventHandler(this.buttonOptions_MouseEnter);
			// 
			// labelMsg
			// 
			this.labelMsg.BackColor = System.Drawing.Color.Transparent;
			this.labelMsg.ForeColor = System.Drawing.Color.Gray;
			this.labelMsg.Location = new System.Drawing.Point(88, 136);
			this.labelMsg.Name = "labelMsg";
			this.labelMsg.Size = new System.Drawing.Size(312, 24);
			this.labelMsg.TabIndex = 8;
			this.labelMsg.Text = "Search network for new version";
			this.labelMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// buttonLogin
			// 
			this.buttonLogin.BackColor = System.Drawing.Color.White;
			this.buttonLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonLogin.ForeColor = System.Drawing.Color.White;
			this.buttonLogin.Location = new System.Drawing.Point(248, 224);
			this.buttonLogin.Name = "buttonLogin";
			this.buttonLogin.Size = new System.Drawing.Size(75, 24);
			this.buttonLogin.TabIndex = 2;
			this.buttonLogin.UseVisualStyleBackColor = false;
			this.buttonLogin.MouseLeave += new System.EventHandler(this.buttonLogin_MouseLeave);
			this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
			this.buttonLogin.MouseEnter += new System.EventHandler(this.buttonLogin_MouseEnter);
			// 
			// textBoxUser
			// 
			this.textBoxUser.BackColor = System.Drawing.Color.White;
			this.textBoxUser.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxUser.ForeColor = System.Drawing.Color.Gray;
			this.textBoxUser.Location = new System.Drawing.Point(96, 175);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(88, 13);
			this.textBoxUser.TabIndex = 0;
			this.textBoxUser.Validated += new System.EventHandler(this.textBoxUser_Validated);
			this.textBoxUser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxUser_KeyPress);
			// 
			// textBoxPwd
			// 
			this.textBoxPwd.BackColor = System.Drawing.Color.White;
			this.textBoxPwd.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxPwd.ForeColor = System.Drawing.Color.Gray;
			this.textBoxPwd.Location = new System.Drawing.Point(96, 200);
			this.textBoxPwd.Name = "textBoxPwd";
			this.textBoxPwd.PasswordChar = '*';
			this.textBoxPwd.Size = new System.Drawing.Size(88, 13);
			this.textBoxPwd.TabIndex = 1;
			this.textBoxPwd.Validated += new System.EventHandler(this.textBoxUser_Validated);
			this.textBoxPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxPwd_KeyPress);
			// 
			// labelSpeed
			// 
			this.labelSpeed.BackColor = System.Drawing.Color.White;
			this.labelSpeed.ForeColor = System.Drawing.Color.Gray;
			this.labelSpeed.Location = new System.Drawing.Point(464, 168);
			this.labelSpeed.Name = "labelSpeed";
			this.labelSpeed.Size = new System.Drawing.Size(72, 23);
			this.labelSpeed.TabIndex = 14;
			this.labelSpeed.Text = "1,456KB/s";
			this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelBytes
			// 
			this.labelBytes.BackColor = System.Drawing.Color.White;
			this.labelBytes.ForeColor = System.Drawing.Color.Gray;
			this.labelBytes.Location = new System.Drawing.Point(368, 232);
			this.labelBytes.Name = "labelBytes";
			this.labelBytes.Size = new System.Drawing.Size(128, 16);
			this.labelBytes.TabIndex = 15;
			this.labelBytes.Text = "1,345,678/2,345,678";
			this.labelBytes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelPercent
			// 
			this.labelPercent.BackColor = System.Drawing.Color.White;
			this.labelPercent.ForeColor = System.Drawing.Color.Gray;
			this.labelPercent.Location = new System.Drawing.Point(456, 200);
			this.labelPercent.Name = "labelPercent";
			this.labelPercent.Size = new System.Drawing.Size(40, 23);
			this.labelPercent.TabIndex = 16;
			this.labelPercent.Text = "57%";
			this.labelPercent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// buttonBreake
			// 
			this.buttonBreake.BackColor = System.Drawing.Color.White;
			this.buttonBreake.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonBreake.ForeColor = System.Drawing.Color.White;
			this.buttonBreake.Location = new System.Drawing.Point(248, 224);
			this.buttonBreake.Name = "buttonBreake";
			this.buttonBreake.Size = new System.Drawing.Size(75, 24);
			this.buttonBreake.TabIndex = 18;
			this.buttonBreake.UseVisualStyleBackColor = false;
			this.buttonBreake.MouseLeave += new System.EventHandler(this.buttonBreake_MouseLeave);
			this.buttonBreake.Click += new System.EventHandler(this.buttonBreake_Click);
			this.buttonBreake.MouseEnter += new System.EventHandler(this.buttonBreake_MouseEnter);
			// 
			// labelTitle
			// 
			this.labelTitle.BackColor = System.Drawing.Color.Transparent;
			this.labelTitle.ForeColor = System.Drawing.Color.Transparent;
			this.labelTitle.Location = new System.Drawing.Point(0, 0);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(520, 24);
			this.labelTitle.TabIndex = 19;
			this.labelTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelTitle_MouseMove);
			this.labelTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.labelTitle_MouseDown);
			this.labelTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.labelTitle_MouseUp);
			// 
			// labelClose
			// 
			this.labelClose.BackColor = System.Drawing.Color.Transparent;
			this.labelClose.ForeColor = System.Drawing.Color.Black;
			this.labelClose.Location = new System.Drawing.Point(528, 0);
			this.labelClose.Name = "labelClose";
			this.labelClose.Size = new System.Drawing.Size(16, 24);
			this.labelClose.TabIndex = 20;
			this.labelClose.Text = "x";
			this.labelClose.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.toolTip1.SetToolTip(this.labelClose, "Close");
			this.labelClose.Click += new System.EventHandler(this.labelClose_Click);
			// 
			// buttonHelp
			// 
			this.buttonHelp.BackColor = System.Drawing.Color.White;
			this.buttonHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonHelp.ForeColor = System.Drawing.Color.White;
			this.buttonHelp.Location = new System.Drawing.Point(206, 163);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(75, 24);
			this.buttonHelp.TabIndex = 21;
			this.buttonHelp.UseVisualStyleBackColor = false;
			this.buttonHelp.Visible = false;
			this.buttonHelp.MouseLeave += new System.EventHandler(this.buttonHelp_MouseLeave);
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			this.buttonHelp.MouseEnter += new System.EventHandler(this.buttonHelp_MouseEnter);
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// LoadingForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(546, 250);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.labelClose);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelPercent);
			this.Controls.Add(this.labelBytes);
			this.Controls.Add(this.labelSpeed);
			this.Controls.Add(this.textBoxPwd);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.buttonLogin);
			this.Controls.Add(this.labelMsg);
			this.Controls.Add(this.buttonOptions);
			this.Controls.Add(this.progressBarTot);
			this.Controls.Add(this.labelTot);
			this.Controls.Add(this.buttonBreake);
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoadingForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Synolin Updater V1.0";
			this.VisibleChanged += new System.EventHandler(this.LoadingForm_VisibleChanged);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LoadingForm_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region --------------- Events ------------------------------------

		#region form event
		/// <summary>
		/// Init waits for the form to become visible so the form paints correctly.
		/// </summary>
		private void LoadingForm_VisibleChanged(object sender, System.EventArgs e)
		{
			if(this.Visible && !initialized)
			{
				initialized = true;
				Init();	// initialize after form loaded that allow for correct form paint
			}
		}

		#endregion

		#region application evens
		private void application_StateChanged(object sender, System.EventArgs e)
		{
			UpdateState();
		}
		#endregion

		#region Settings
		/// <summary>
		/// Handler for the options button. The config is saved whatever result the proxy dialog
		/// returns.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			FormProxy formProxy = new FormProxy(application.ProxyAccount);
			if(formProxy.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
			}
			application.Save(ConfigPath);
		}
		#endregion

		#region application_PartArrived; -------------------------------
		/// <summary>
		/// Download progress callback; it re-invokes itself synchronously on the UI thread when
		/// called from another thread.
		/// </summary>
		private void application_PartArrived(Weldatix.Net.Internet.Client.MessageClient messageClient, FileMirrorOperator fileMirror)
		{
			if(this.InvokeRequired)
			{
				Weldatix.Net.Internet.Client.MessageClientFileMirrorHandler d1 = new Weldatix.Net.Internet.Client.MessageClientFileMirrorHandler(application_PartArrived);
				this.Invoke(d1, new object[] {messageClient, fileMirror});
			}
			else
			{
				// The cast throws if the manager passes another FileMirrorOperator type.
				Weldatix.Net.Internet.Client.Operators.ClientFileMirrorOperator el = (Weldatix.Net.Internet.Client.Operators.ClientFileMirrorOperator)fileMirror;
				
				this.progressBarTot.Visible		= true;

					
				// Clamped to the bar's 0 to 100 range, so a Percent of 100.4 shows as 100.
				this.progressBarTot.Value		= Math.Min(100, (int)el.Percent);
				
				// Bytes per second are divided by 1000: an AvgSpeed of 1456000 shows as "1,456
				// kB/s".
				labelSpeed.Text	= String.Format(en_cultureInfo, "{0:#,#0} kB/s", el.AvgSpeed/1000f);
				labelTot.Text	= el.CurrentFiles + "/" + el.TotalFiles;
				labelPercent.Text = String.Format("{0:#,#0}%", el.Percent);
				labelBytes.Text = String.Format("{0:#,#0}/{1:#,#0}", el.CurrentBytes, el.TotalBytes);
				
			}
		}
		#endregion

		#region textbox user/pwd
		/// <summary>
		/// Attached to both text boxes, so leaving either one copies both values into the manager.
		/// </summary>
		private void textBoxUser_Validated(object sender, System.EventArgs e)
		{
			application.Login = textBoxUser.Text;
			application.Password = textBoxPwd.Text;
		}

		/// <summary>
		/// Enter moves from the user name to the password.
		/// </summary>
		private void textBoxUser_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				textBoxPwd.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Enter in the password box moves focus to the login button, which raises the password
		/// box's Validated event, so the credentials reach the manager before the login starts.
		/// </summary>
		private void textBoxPwd_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				this.buttonLogin.Focus();
				e.Handled = true;
				this.buttonLogin_Click(this, EventArgs.Empty);
			}

		}
		#endregion

		#region form open/close events
		private void LoadingForm_Closing(object sender, CancelEventArgs e)
		{
		}
		#endregion
		
		#region Messages
		private void MessageClient_MessageErrorReceived(Weldatix.Net.Internet.Client.MessageClient messageClient, Weldatix.Net.Internet.Client.MessageRequest request)
		{
			
		}

		#endregion

		
		// ------------------------------------------------------------------------
		public DialogResult ShowMsgBox(String text, String caption, MessageBoxButtons buttons)
		{
			// The message box is always shown on the UI thread; from another thread the call
			// blocks until the user answers.
			if(this.InvokeRequired)
			{
		
				ShowMsgBoxDelegate d = new ShowMsgBoxDelegate(ShowMsgBox);
				return ((DialogResult)Invoke(d, new object[] {text, caption, buttons}));
			}
			else return MessageBox.Show(text, caption, buttons);
		}

		// ------------------------------------------------------------------------
		private void buttonLogin_Click(object sender, System.EventArgs e)
		{
			// Another Synolin process must be closed first: Yes kills it and continues, while No
			// closes the installer with returnCode still -1.
			if(application.CheckForOtherSynolinRunning()) 
			{
				if(MessageBox.Show("Another instance of Synolin was found. If you will proceed old Synolin will be closed. Do you want to proceed and close old instance of Synolin?", "Warn", MessageBoxButtons.YesNo) == DialogResult.Yes) application.KillOldSynolin();
				else 
				{
					this.Close();
					return;
				}
			}
			buttonLogin.Visible	= false;
			this.buttonHelp.Visible = false;
			// The break button sits at the same position as login, so it takes over focus once
			// login is hidden.
			this.buttonBreake.Focus();
			application.LogIn();
		}

		private void buttonLogin_MouseEnter(object sender, System.EventArgs e)
		{
            buttonLogin.Image = application.Images.ButtonOkSplashed;
		}

		private void buttonLogin_MouseLeave(object sender, System.EventArgs e)
		{
            buttonLogin.Image = application.Images.ButtonOk;
		}

		private void buttonOptions_MouseEnter(object sender, System.EventArgs e)
		{
            buttonOptions.Image = application.Images.ButtonOptionsSplashed;
		}

		private void buttonOptions_MouseLeave(object sender, System.EventArgs e)
		{
            buttonOptions.Image = application.Images.ButtonOptions;
		}


		/// <summary>
		/// Abort path: the manager is disposed and the form closed without setting returnCode.
		/// </summary>
		private void buttonBreake_Click(object sender, System.EventArgs e)
		{
			log.Info("Synolin installation aborted");
			application.Dispose();
			Close();
		}

		private void buttonBreake_MouseLeave(object sender, System.EventArgs e)
		{
			buttonBreake.Image	= application.Images.ButtonBreak;
		}

		private void buttonBreake_MouseEnter(object sender, System.EventArgs e)
		{
            buttonBreake.Image = application.Images.ButtonBreakSplashed;
		}

		private void buttonHelp_MouseLeave(object sender, System.EventArgs e)
		{
            buttonHelp.Image = application.Images.ButtonHelp;
		}

		private void buttonHelp_MouseEnter(object sender, System.EventArgs e)
		{
            buttonHelp.Image = application.Images.ButtonHelpSplashed;
		}

		/// <summary>
		/// Drag state for moving the borderless window by its title label.
		/// </summary>
		bool mouseIsDown = false;
		Point mousePos = new Point();

		private void labelTitle_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Stores the cursor offset inside the label; the label sits at 0,0, so this is also
			// the offset from the form's top-left corner.
			mousePos.X = e.X;
			mousePos.Y = e.Y;
			
			mouseIsDown = true;
		}

		private void labelTitle_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouseIsDown = false;
		}

		private void labelTitle_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(mouseIsDown)
			{
				Point screenPos = Control.MousePosition;
	
				// The window origin is the screen cursor minus the stored offset: cursor (500,300)
				// with offset (40,10) puts the form at (460,290).
				screenPos.X -= mousePos.X;
				screenPos.Y -= mousePos.Y;
				this.Location = screenPos;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// One-pixel black frame; subtracting 1 keeps the right and bottom edges inside the
			// window.
			e.Graphics.DrawRectangle(borderPen, 0, 0, this.Width-1, this.Height-1);
		}

		/// <summary>
		/// Same abort path as the break button.
		/// </summary>
		private void labelClose_Click(object sender, System.EventArgs e)
		{
			log.Info("Synolin installation aborted");
			application.Dispose();
			Close();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			// Shown modally with the current LastErrorId and disposed once closed.
			FormMyHelp formMyHelp = new FormMyHelp(application.LastErrorId);
			formMyHelp.ShowDialog();
			formMyHelp.Dispose();
		}

		/// <summary>
		/// Fires once, one second after Init, because it disables itself; an Error state already
		/// shown is left as is.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			timer1.Enabled = false;
			if(this.application.State != ApplicationManagerState.Error) 
			{
				labelMsg.Text = "Sending email. Please wait.";
				application.State = ApplicationManagerState.InitErrorCheck;
			}
			this.BringToFront();
		}
		#endregion
	}
}
