/*
 * Loads mesh files into an ObjectMesh through a subclass's LoadLayers, then assembles the result
 * as the read options ask. A single path is parsed from one shared-read stream; a path with '*' or
 * an explicit list is read one file per layer, with each layer's id taken from its file name. The
 * collected mesh gets the reader's Version and is normalized. Unless the mode is Layers_Pure,
 * InteractivePostProcess then builds a renamed, material or mapped mesh, or shows an options
 * dialog when the mode is Undefined. Helpers remap point axes between coordinate conventions and
 * show or close a progress form.
 */
namespace Weldatix.Open3D.Storage
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using log4net;
    using System.Globalization;
    using Weldatix.Open3D.Storage;
    using System.Windows.Forms;
	public abstract class ObjectReader
	{
		/// <summary>
		/// Created once for the "en" culture name; subclasses can use it so number parsing does not
		/// depend on the machine's locale.
		/// </summary>
		public static CultureInfo en_cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en");
		/// <summary>
		/// Matches ShowOptionsForm so that Control.Invoke can run it on the owner's UI thread.
		/// </summary>
		private delegate DialogResult ShowDialogHandler(Form form, string filePath, ReadOptions options);

		/// <summary>
		/// When not null, the single-stream Load copies it onto the mesh, and only then does the
		/// Undefined dialog get a Layers_DifferentMap candidate.
		/// </summary>
		private Dictionary<string, string> differentLayerMap;
		#region Properties
		/// <summary>
		/// Stamped onto the Version of every mesh that the Load overloads build.
		/// </summary>
		public abstract int Version
		{
			get;
		}
		public abstract ObjectFormat[] InputFormats
		{
			get;
		}
		/// <summary>
		/// Written into the caller's options when AssemblyMode arrives as Undefined, before the
		/// dialog is built.
		/// </summary>
		public abstract LoadOptionsAssemblyMode DefaultAssemblyMode
		{
			get;
		}

		/// <summary>
		/// Each public Load sets this before LoadLayers runs, so an override can read the current
		/// options while parsing.
		/// </summary>
		protected ReadOptions options;
		protected IFormImportExportProgress formProgress;
		protected bool abort;
		#endregion
		#region Properties
		public IFormImportExportProgress FormProgress
		{
			get
			{
				return this.formProgress;
			}
			set
			{
				this.formProgress = value;
			}
		}
		public Dictionary<string, string> DifferentLayerMap
		{
			get
			{
				return this.differentLayerMap;
			}
			set
			{
				this.differentLayerMap = value;
			}
		}
		#endregion
		#region Methods
		public ObjectReader()
		{
		}
		/// <summary>
		/// With normalize set, trailing underscores are stripped: "Part__" gives "Part", and "___"
		/// gives an empty string because i ends at -1 and Substring(0, 0) is taken. A name with no
		/// trailing underscore, or an empty name, comes back unchanged. A null name throws only
		/// when normalize is true.
		/// </summary>
		protected string GetLayerName(string rowLayer, bool normalize)
		{
			if (!normalize)
			{
				return rowLayer;
			}
			int i = 0;
			i = rowLayer.Length - 1;
			while (i >= 0 && rowLayer[i] == '_')
			{
				i--;
			}
			if (i == rowLayer.Length - 1)
			{
				return rowLayer;
			}
			return rowLayer.Substring(0, i + 1);
		}
		protected void FireMessage(string message)
		{
		}
		/// <summary>
		/// A path containing '*' stands for a set of per-layer files, each read separately.
		/// Otherwise the file is opened for shared reading and parsed by the stream overload, and
		/// the finally block closes it even when parsing throws.
		/// </summary>
		public virtual ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			if (filePath.Contains("*"))
			{
				this.options = options;
				ObjectMesh objectMesh = new ObjectMesh();
				// Expands the pattern into the individual layer files; stopOnError is forwarded to
				// each LoadLayers call.
				string[] files = StorageManager.EachLayerAsSeparateFile_GetFiles(filePath);
				objectMesh = this.Load(files, format, options, stopOnError);
				if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
				{
					return objectMesh;
				}
				return this.InteractivePostProcess(filePath, options, iFormReadOptions, objectMesh);
			}
			Stream fileSync = null;
			ObjectMesh result;
			try
			{
                fileSync = Weldatix.IO.FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                result = this.Load(filePath, fileSync, format, options, iFormReadOptions, stopOnError);
			}
			finally
			{
				Weldatix.IO.FileSync.Close(filePath, (FileStream)fileSync);
			}
			return result;
		}
		/// <summary>
		/// Works like the wildcard branch of the single-path Load, but on an explicit list; "*" is
		/// passed to the dialog's Init in place of a real path.
		/// </summary>
		public ObjectMesh Load(string[] filePaths, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			this.options = options;
			ObjectMesh objectMesh = new ObjectMesh();
			objectMesh = this.Load(filePaths, format, options, stopOnError);
			if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
			{
				return objectMesh;
			}
			return this.InteractivePostProcess("*", options, iFormReadOptions, objectMesh);
		}
		/// <summary>
		/// Reads each file as a single layer. A file yielding several layers is logged and skipped,
		/// and one yielding none adds nothing. The first failure is rethrown wrapped with that
		/// file's name, which stops the loop. Version and Normalize are applied once, after all
		/// files.
		/// </summary>
		private ObjectMesh Load(string[] fileList, ObjectFormat format, ReadOptions options, bool stopOnError)
		{
			ObjectMesh objectMesh = new ObjectMesh();
			// Reused across iterations; each finally closes the handle opened in its own
			// iteration.
			Stream fileSync = null;
			string[] files = fileList;
			for (int i = 0; i < files.Length; i++)
			{
				string fileName = files[i];
				try
				{
                    fileSync = Weldatix.IO.FileSync.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    ObjectLayer[] layers = this.LoadLayers(fileSync, format, options.NormalizeNames, options.Encoding, stopOnError);
					if (layers.Length > 1)
					{
						LogManager.GetLogger("ObjectReader").Error("File contains more than one layer: " + fileName);
					}
					else if (layers.Length == 1)
					{
						// The layer id comes from the file name, not from the file contents.
						layers[0].Id = StorageManager.EachLayerAsSeparateFile_GetLayerId(fileName);
						objectMesh.Layers.Add(layers[0]);
					}
				}
				catch (System.Exception innerException)
				{
					throw new System.Exception("Error reading file: " + fileName, innerException);
				}
				finally
				{
                    Weldatix.IO.FileSync.Close(fileName, (FileStream)fileSync);
				}
			}
			objectMesh.Version = this.Version;
			objectMesh.Normalize();
			return objectMesh;
		}
		/// <summary>
		/// Parses every layer from a stream the caller already opened; this method does not close
		/// it. Layers are added in the order LoadLayers returns them, and the different-layer map
		/// is attached before Normalize runs.
		/// </summary>
		public ObjectMesh Load(string filePath, Stream reader, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			this.options = options;
			ObjectMesh objectMesh = new ObjectMesh();
			ObjectLayer[] layers = this.LoadLayers(reader, format, options.NormalizeNames, options.Encoding, stopOnError);
			if (this.differentLayerMap != null)
			{
				objectMesh.DifferentLayerMap = this.differentLayerMap;
			}
			for (int i = 0; i < layers.Length; i++)
			{
				ObjectLayer layer = layers[i];
				objectMesh.Layers.Add(layer);
			}
			objectMesh.Version = this.Version;
			objectMesh.Normalize();
			if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
			{
				return objectMesh;
			}
			return this.InteractivePostProcess(filePath, options, iFormReadOptions, objectMesh);
		}
		/// <summary>
		/// Turns the raw layer mesh into the mesh the assembly mode asks for. For Undefined, the
		/// options switch to the reader's default mode, every candidate mesh is built on a dialog,
		/// and the dialog's CurrentObject after it closes becomes the result. Any mode not listed
		/// returns null.
		/// </summary>
		private ObjectMesh InteractivePostProcess(string filePath, ReadOptions options, IFormReadOptions iFormReadOptions, ObjectMesh mesh)
		{
			switch (options.AssemblyMode)
			{
			case LoadOptionsAssemblyMode.Layers_Pure:
				return mesh;
			case LoadOptionsAssemblyMode.Layers_Renamed:
				return mesh.CreateRenamedMesh(options);
			case LoadOptionsAssemblyMode.Material:
				return mesh.CreateMaterialMesh(options);
			case LoadOptionsAssemblyMode.Layers_DifferentMap:
				return mesh.CreateLayerMeshFrom_DifferentLayerMap(options);
			case LoadOptionsAssemblyMode.Undefined:
				// This writes into the caller's options object, so the candidate meshes below are
				// built with the default mode rather than Undefined.
				options.AssemblyMode = this.DefaultAssemblyMode;
				Form form = null;
				// Reuses the caller's dialog unless it has been disposed; otherwise a fresh
				// FormReadOptions is used.
				if (iFormReadOptions != null && !iFormReadOptions.Form.IsDisposed)
				{
					form = iFormReadOptions.Form;
				}
				else
				{
					form = new FormReadOptions();
				}
				((IFormReadOptions)form).ObjectLayer = mesh;
				((IFormReadOptions)form).ObjectLayerRenamed = mesh.CreateRenamedMesh(options);
				((IFormReadOptions)form).ObjectMaterial = mesh.CreateMaterialMesh(options);
				// The mapped candidate exists only when the mesh carries a map; otherwise that
				// dialog property is left as it was.
				if (mesh.DifferentLayerMap != null)
				{
					((IFormReadOptions)form).ObjectLayerDiffrentMap = mesh.CreateLayerMeshFrom_DifferentLayerMap(options);
				}
				if (form.Owner != null)
				{
					// When called off the owner's UI thread, the dialog is marshalled to that
					// thread; every path runs Init and Build through ShowOptionsForm.
					if (form.Owner.InvokeRequired)
					{
						form.Owner.Invoke(new ObjectReader.ShowDialogHandler(this.ShowOptionsForm), new object[]
						{
							form,
							filePath,
							options
						});
					}
					else
					{
						this.ShowOptionsForm(form, filePath, options);
					}
				}
				else
				{
					this.ShowOptionsForm(form, filePath, options);
				}
				// Read after the modal dialog has closed, whatever it returned; the DialogResult
				// from either call path is discarded.
				return ((IFormReadOptions)form).CurrentObject;
			default:
				return null;
			}
		}
		/// <summary>
		/// Runs Init, then Build, then blocks in ShowDialog until the form is closed.
		/// </summary>
		private DialogResult ShowOptionsForm(Form form, string filePath, ReadOptions options)
		{
			((IFormReadOptions)form).Init(filePath, options);
			((IFormReadOptions)form).Build();
			return form.ShowDialog();
		}
		/// <summary>
		/// Subclasses override this to parse a stream into layers. Every Load reads the Length of
		/// the result, so the null returned here makes loading throw.
		/// </summary>
		protected virtual ObjectLayer[] LoadLayers(Stream reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode textDecodeName, bool stopOnError)
		{
			return null;
		}
		/// <summary>
		/// Ruota i punti dalla visione di applicazioni esterne alla visione di Open3D
		/// </summary>
		public static void RotatePoints(float[] p, LoadOptionsRotation rotation)
		{
			// Treats p as consecutive x, y, z triples and rewrites them in place. A length that is
			// not a multiple of three makes the last partial triple index past the end and throw.
			// Each forward/up pair is tested on its own, so a value holding several forward or up
			// flags gets every matching remap applied in turn.
			float x;
			float y;
			float z;
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = p[i + 2];
					p[i + 1] = x;
					p[i + 2] = y;
				}
			}
			// Here (1,2,3) becomes (-3,1,-2).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYUp))
			{
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j];
					y = p[j + 1];
					z = p[j + 2];
					p[j] = -p[j + 2];
					p[j + 1] = x;
					p[j + 2] = -y;
				}
			}
			// Z is kept, so (1,2,3) becomes (-2,1,3).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZUp))
			{
				for (int k = 0; k < p.Length; k += 3)
				{
					x = p[k];
					y = p[k + 1];
					z = p[k + 2];
					p[k] = -y;
					p[k + 1] = x;
					p[k + 2] = p[k + 2];
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZUp))
			{
				for (int l = 0; l < p.Length; l += 3)
				{
					x = p[l];
					y = p[l + 1];
					z = p[l + 2];
					p[l] = y;
					p[l + 1] = x;
					p[l + 2] = -z;
				}
			}
			// Here (1,2,3) becomes (-3,-1,2).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYUp))
			{
				for (int m = 0; m < p.Length; m += 3)
				{
					x = p[m];
					y = p[m + 1];
					z = p[m + 2];
					p[m] = -z;
					p[m + 1] = -x;
					p[m + 2] = y;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYUp))
			{
				for (int n = 0; n < p.Length; n += 3)
				{
					x = p[n];
					y = p[n + 1];
					z = p[n + 2];
					p[n] = z;
					p[n + 1] = -x;
					p[n + 2] = -y;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = y;
					p[i + 1] = -x;
					p[i + 2] = z;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -y;
					p[i + 1] = -x;
					p[i + 2] = -z;
				}
			}
			// +Y forward with +X up swaps x and z and negates the new x: (1,2,3) becomes (-3,2,1).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -z;
					p[i + 1] = y;
					p[i + 2] = x;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = z;
					p[i + 1] = y;
					p[i + 2] = -x;
				}
			}
			// +Y forward with +Z up leaves every point unchanged; GetDefaultRotation returns this
			// pair for .ase and for unknown extensions.
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = x;
					p[i + 1] = y;
					p[i + 2] = z;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -x;
					p[i + 1] = y;
					p[i + 2] = -z;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = z;
					p[i + 1] = -y;
					p[i + 2] = x;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -z;
					p[i + 1] = -y;
					p[i + 2] = -x;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -x;
					p[i + 1] = -y;
					p[i + 2] = z;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = x;
					p[i + 1] = -y;
					p[i + 2] = -z;
				}
			}
			// Here (1,2,3) becomes (2,3,1).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = y;
					p[i + 1] = z;
					p[i + 2] = x;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -y;
					p[i + 1] = z;
					p[i + 2] = -x;
				}
			}
			// This is the default for .ply: (1,2,3) becomes (-1,3,2).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -x;
					p[i + 1] = z;
					p[i + 2] = y;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = x;
					p[i + 1] = z;
					p[i + 2] = -y;
				}
			}
			// Here (1,2,3) becomes (-2,-3,1).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -y;
					p[i + 1] = -z;
					p[i + 2] = x;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusXUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = y;
					p[i + 1] = -z;
					p[i + 2] = -x;
				}
			}
			// This is the default for .lwo and .stl: (1,2,3) becomes (1,-3,2).
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.plusYUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = x;
					p[i + 1] = -z;
					p[i + 2] = y;
				}
			}
			if (BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusZForward) && BitHelper.ContainsFlag(rotation, LoadOptionsRotation.minusYUp))
			{
				for (int i = 0; i < p.Length; i += 3)
				{
					x = p[i];
					y = p[i + 1];
					z = p[i + 2];
					p[i] = -x;
					p[i + 1] = -z;
					p[i + 2] = -y;
				}
			}
		}

		/// <summary>
		/// Compares the lower-cased extension, including its leading dot, against three formats.
		/// Any other extension, ".ase" included, gets +Z up with +Y forward, which RotatePoints
		/// leaves unchanged. A null extension throws.
		/// </summary>
		public LoadOptionsRotation GetDefaultRotation(string fileExtension)
		{
			if (fileExtension.ToLower() == ".lwo")
			{
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.minusZForward;
			}
			if (fileExtension.ToLower() == ".ply")
			{
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.plusZForward;
			}
            if (fileExtension.ToLower() == ".ase")
			{
                return LoadOptionsRotation.plusZUp | LoadOptionsRotation.plusYForward;
			}
			if (fileExtension.ToLower() == ".stl")
			{
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.minusZForward;
            }
            return LoadOptionsRotation.plusZUp | LoadOptionsRotation.plusYForward;
		}

		/// <summary>
		/// Subscribes the handler to the progress form's Abort event, then shows the form. When it
		/// has no Owner, it is shown on the calling thread; otherwise it is shown through
		/// Owner.Invoke, so Show runs on the owner's thread. The progress object must be a Form, or
		/// the cast throws. Each call adds the handler again. Nothing happens when no progress form
		/// is set.
		/// </summary>
		public void ShowProgressForm(EventHandler formProgress_AbortHandler)
		{
			System.Windows.Forms.MethodInvoker ShowFormProgress = null;
			if (this.formProgress != null)
			{
				this.formProgress.Abort += formProgress_AbortHandler;
				if (((Form)formProgress).Owner == null)
				{
					log4net.LogManager.GetLogger("ObjReader").Warn("FormProgress.Owner not set. Can not call invoke. Calling showDialog in current thread!");
					this.formProgress.Show();
				}
				else
				{
					Form owner = ((Form)formProgress).Owner;
					if (ShowFormProgress == null)
					{
						ShowFormProgress = (() =>
						{
							this.formProgress.Show();
						});
					}
					// Invoke waits until the delegate has run on the owner's thread.
					owner.Invoke(ShowFormProgress);
				}
			}
		}

		/// <summary>
		/// Clears the reference after closing, so a second call does nothing and ShowProgressForm
		/// does nothing until FormProgress is set again.
		/// </summary>
		public void CloseProgressForm()
		{
			if (this.formProgress != null)
			{
				this.formProgress.CloseForm();
				this.formProgress = null;
			}
		}
		#endregion
	}
}
