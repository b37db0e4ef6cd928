/*
 * Base class for mesh readers. A public Load overload opens a single file, a wildcard set of
 * per-layer files or a caller's stream, and passes the data to the LoadLayers override. It gathers
 * the returned layers into an ObjectMesh, stamps it with Version and normalizes it. Unless the
 * assembly mode is Layers_Pure, InteractivePostProcess then rebuilds the mesh by renaming, by
 * material or from the different-layer map, or, when the mode is Undefined, lets a read-options
 * dialog choose. RotatePoints and GetDefaultRotation handle axis conventions, and the
 * ProgressForm_ methods forward to an optional progress form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Weldatix.IO;

namespace Weldatix.Open3D.Storage
{
	public abstract class ObjectReader
	{
		/// <summary>
		/// Optional progress form. Each ProgressForm_ method does nothing while this is null.
		/// </summary>
		protected IFormImportExportProgress formProgress = null;
		/// <summary>
		/// When set, this is copied onto every mesh built by Load, which makes the
		/// Layers_DifferentMap rebuild possible.
		/// </summary>
		protected Dictionary<string, string> differentLayerMap = null;
		protected bool abort = false;

		/// <summary>
		/// Set by every public Load path before LoadLayers runs, so an override can read the
		/// options it was called with.
		/// </summary>
		protected ReadOptions options;
		/// <summary>
		/// English culture, created once and shared by all readers.
		/// </summary>
		public static System.Globalization.CultureInfo en_cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en");

		public abstract int Version { get; }
		public abstract ObjectFormat[] InputFormats { get; }
		public abstract LoadOptionsAssemblyMode DefaultAssemblyMode { get; }

		public IFormImportExportProgress FormProgress { set { formProgress = value; } get { return formProgress; } }
		public Dictionary<string, string> DifferentLayerMap { set { differentLayerMap = value; } get { return differentLayerMap; } }

		public virtual bool ForceDefaultAssemblyMode { get { return false; } }

		public ObjectReader()
		{
		}

		/// <summary>
		/// Trims trailing underscores only when normalize is true. For example, "Wall__" scans back
		/// from index 5 to index 3 and returns "Wall". For "___" the index ends at -1 and the
		/// result is the empty string. An empty input skips the loop and is returned unchanged,
		/// because i starts equal to Length - 1.
		/// </summary>
		protected string GetLayerName(string rowLayer, bool normalize)
		{
			if (normalize == false)
				return rowLayer;

			int i = 0;

			//strip trailing underscores
			i = rowLayer.Length - 1;

			while (i >= 0 && rowLayer[i] == '_')
			{
				i--;
			}

			// If no underscore was found, i was never moved, so the original string is returned
			// without allocating a substring.
			if (i == rowLayer.Length - 1)
				return rowLayer;
			else
				return rowLayer.Substring(0, i + 1);
		}

		protected void FireMessage(string message)
		{
		}
		/// <summary>
		/// A path containing '*' is treated as one file per layer. The matching files are listed
		/// and each is loaded as a single layer. Any other path is opened for shared reading and
		/// handed to the stream overload, and the stream is closed in finally even when loading
		/// throws.
		/// </summary>
		public virtual ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			if (filePath.Contains("*"))
			{
				this.options = options;
				ObjectMesh ret = new ObjectMesh();
				string[] fileList = StorageManager.EachLayerAsSeparateFile_GetFiles(filePath);

				// This calls the private four-argument overload, which does the per-file loading.
				// Post-processing happens here afterwards, using the wildcard path for the dialog.
				ret = Load(fileList, format, options, stopOnError);

				if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
					return ret;
				else
					return InteractivePostProcess(filePath, options, iFormReadOptions, ret);
			}
			else
			{
				Stream stream = null;
				try
				{
					stream = FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

					return Load(filePath, stream, format, options, iFormReadOptions, stopOnError);
				}
				finally
				{
					FileSync.Close(filePath, stream);
				}


			}
		}

		/// <summary>
		/// Same as the wildcard path, but for a file list the caller has already built. The dialog
		/// receives "*" as the file path.
		/// </summary>
		public ObjectMesh Load(string[] filePaths, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			this.options = options;

			ObjectMesh ret = new ObjectMesh();
			ret = Load(filePaths, format, options, stopOnError);

			if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
				return ret;
			else
				return InteractivePostProcess("*", options, iFormReadOptions, ret);
		}

		/// <summary>
		/// Loads each file as one layer. The layer Id comes from the file name. A file yielding
		/// more than one layer is logged and skipped, and a file yielding none adds nothing. Any
		/// failure is rethrown with the file name, and the stream is closed after each file.
		/// </summary>
		private ObjectMesh Load(string[] fileList, ObjectFormat format, ReadOptions options, bool stopOnError)
		{
			ObjectMesh mesh = new ObjectMesh();
			Stream stream = null;
			foreach (string file in fileList)
			{
				try
				{
					stream = FileSync.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
					ObjectLayer[] layers = LoadLayers(stream, format, options.NormalizeNames, options.Encoding, options.Password, stopOnError);
					if (layers.Length > 1)
					{
						log4net.LogManager.GetLogger("ObjectReader").Error("File contains more than one layer: " + file);
					}
					else if (layers.Length == 1)
					{
						// The Id ties the layer back to its file, so a wildcard save can write it
						// to the same file again.
						layers[0].Id = StorageManager.EachLayerAsSeparateFile_GetLayerId(file);
						mesh.Layers.Add(layers[0]);
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Error reading file: " + file, ex);
				}
				finally
				{
					FileSync.Close(file, stream);
				}
			}
			if (differentLayerMap != null)
				mesh.DifferentLayerMap = differentLayerMap;

			mesh.Version = this.Version;

			mesh.Normalize();
			return mesh;
		}

		/// <summary>
		/// The caller owns the stream: it is read but not closed here. The layers are added in the
		/// order LoadLayers returns them, before Normalize runs.
		/// </summary>
		public virtual ObjectMesh Load(string filePath, Stream reader, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			this.options = options;
			ObjectMesh mesh = new ObjectMesh();

			ObjectLayer[] layers = LoadLayers(reader, format, options.NormalizeNames, options.Encoding, options.Password, stopOnError);

			if (differentLayerMap != null)
				mesh.DifferentLayerMap = differentLayerMap;

			foreach (ObjectLayer layer in layers)
				mesh.Layers.Add(layer);

			mesh.Version = this.Version;
			mesh.Normalize();

			if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
				return mesh;


			else
				return InteractivePostProcess(filePath, options, iFormReadOptions, mesh);
		}

		/// <summary>
		/// Layers_Pure returns the mesh as is. The three other concrete modes each return a rebuilt
		/// mesh. Any mode not listed returns null.
		/// </summary>
		protected ObjectMesh InteractivePostProcess(string filePath, ReadOptions options, IFormReadOptions iFormReadOptions, ObjectMesh mesh)
		{
			switch (options.AssemblyMode)
			{
				case LoadOptionsAssemblyMode.Layers_Pure:
					return mesh;

				case LoadOptionsAssemblyMode.Layers_Renamed:
					// then post process mesh
					return mesh.CreateRenamedMesh(options);

				case LoadOptionsAssemblyMode.Material:
					// then post process mesh
					return mesh.CreateMaterialMesh(options);

				case LoadOptionsAssemblyMode.Layers_DifferentMap:
					// then post process mesh
					return mesh.CreateLayerMeshFrom_DifferentLayerMap(options);

				// Undefined is replaced by the reader's default in the caller's own options
				// object, so the dialog starts from that mode and later uses of the same options
				// no longer see Undefined.
				case LoadOptionsAssemblyMode.Undefined:
					options.AssemblyMode = DefaultAssemblyMode;
					Form iForm = null;
					// A dialog supplied by the caller is reused unless it has been disposed;
					// otherwise a new FormReadOptions is created for this call.
					if (iFormReadOptions != null && !iFormReadOptions.Form.IsDisposed)
					{
						iForm = iFormReadOptions.Form;
					}
					else
						iForm = new FormReadOptions();


					((IFormReadOptions)iForm).ObjectLayer = mesh;
					// All candidate meshes are built up front so the dialog can switch between
					// them. When ForceDefaultAssemblyMode is true, the dialog gets only the
					// unprocessed mesh.
					if (!ForceDefaultAssemblyMode)
					{
						((IFormReadOptions)iForm).ObjectLayerRenamed = mesh.CreateRenamedMesh(options);
						((IFormReadOptions)iForm).ObjectMaterial = mesh.CreateMaterialMesh(options);
						// The different-map candidate is only offered when a map was attached
						// during Load.
						if (mesh.DifferentLayerMap != null)
							((IFormReadOptions)iForm).ObjectLayerDiffrentMap = mesh.CreateLayerMeshFrom_DifferentLayerMap(options);
					}

					if (iForm.Owner != null)
					{
						// On a thread other than the owner's, the dialog is shown through Invoke
						// on the owner's thread; every path runs Init and Build.
						if (iForm.Owner.InvokeRequired)
							iForm.Owner.Invoke(new ShowDialogHandler(ShowOptionsForm), iForm, filePath, options);
						else
							ShowOptionsForm(iForm, filePath, options);
					}
					else
						ShowOptionsForm(iForm, filePath, options);

					// The dialog's current object is returned whatever the dialog result was, so a
					// cancelled dialog still yields a mesh.
					return ((IFormReadOptions)iForm).CurrentObject;

				default:
					return null;
			}
		}


		private delegate DialogResult ShowDialogHandler(Form form, string filePath, ReadOptions options);
		/// <summary>
		/// Init must run before Build so the form knows the path and options it builds from.
		/// ShowDialog blocks until the form closes.
		/// </summary>
		private DialogResult ShowOptionsForm(Form form, string filePath, ReadOptions options)
		{
			((IFormReadOptions)form).Init(filePath, options);
			((IFormReadOptions)form).Build();

			return form.ShowDialog();
		}

		/// <summary>
		/// Subclasses override this to parse the stream. The Load methods read the result's Length
		/// or iterate it, so an override must return an array, which may be empty.
		/// </summary>
		protected virtual ObjectLayer[] LoadLayers(Stream reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode textDecodeName, string password, bool stopOnError)
		{
			return null;
		}


		/// <summary>
		/// Reorders and negates coordinates in place, reading p as consecutive x, y, z triples. The
		/// forward and up flags are tested as pairs. If several pairs are present, each matching
		/// loop runs in turn on the values left by the previous one. If no pair matches, p is
		/// unchanged.
		/// </summary>
		public static void RotatePoints(float[] p, LoadOptionsRotation rotation)
		{
			float x, y;
			float z;
			// For example, with plusXForward and plusYUp, the point (1, 2, 3) becomes (3, 1, 2):
			// the new x takes the old z, the new y the old x, and the new z the old y.
			if (rotation.ContainsFlag(LoadOptionsRotation.plusXForward) && rotation.ContainsFlag(LoadOptionsRotation.plusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = p[j + 2];
					p[j + 1] = x;
					p[j + 2] = y;
				}

			if (rotation.ContainsFlag(LoadOptionsRotation.plusXForward) && rotation.ContainsFlag(LoadOptionsRotation.minusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -p[j + 2];
					p[j + 1] = x;
					p[j + 2] = -y;
				}

			if (rotation.ContainsFlag(LoadOptionsRotation.plusXForward) && rotation.ContainsFlag(LoadOptionsRotation.plusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -y;
					p[j + 1] = x;
					p[j + 2] = p[j + 2];
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusXForward) && rotation.ContainsFlag(LoadOptionsRotation.minusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = y;
					p[j + 1] = x;
					p[j + 2] = -z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusXForward) && rotation.ContainsFlag(LoadOptionsRotation.plusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -z;
					p[j + 1] = -x;
					p[j + 2] = y;
				}

			if (rotation.ContainsFlag(LoadOptionsRotation.minusXForward) && rotation.ContainsFlag(LoadOptionsRotation.minusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = z;
					p[j + 1] = -x;
					p[j + 2] = -y;
				}

			if (rotation.ContainsFlag(LoadOptionsRotation.minusXForward) && rotation.ContainsFlag(LoadOptionsRotation.plusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = y;
					p[j + 1] = -x;
					p[j + 2] = z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusXForward) && rotation.ContainsFlag(LoadOptionsRotation.minusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -y;
					p[j + 1] = -x;
					p[j + 2] = -z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusYForward) && rotation.ContainsFlag(LoadOptionsRotation.plusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -z;
					p[j + 1] = y;
					p[j + 2] = x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusYForward) && rotation.ContainsFlag(LoadOptionsRotation.minusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = z;
					p[j + 1] = y;
					p[j + 2] = -x;
				}


			// This pair maps each coordinate to itself, so points stay as they are.
			if (rotation.ContainsFlag(LoadOptionsRotation.plusYForward) && rotation.ContainsFlag(LoadOptionsRotation.plusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = x;
					p[j + 1] = y;
					p[j + 2] = z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusYForward) && rotation.ContainsFlag(LoadOptionsRotation.minusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -x;
					p[j + 1] = y;
					p[j + 2] = -z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusYForward) && rotation.ContainsFlag(LoadOptionsRotation.plusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = z;
					p[j + 1] = -y;
					p[j + 2] = x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusYForward) && rotation.ContainsFlag(LoadOptionsRotation.minusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -z;
					p[j + 1] = -y;
					p[j + 2] = -x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusYForward) && rotation.ContainsFlag(LoadOptionsRotation.plusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -x;
					p[j + 1] = -y;
					p[j + 2] = z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusYForward) && rotation.ContainsFlag(LoadOptionsRotation.minusZUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = x;
					p[j + 1] = -y;
					p[j + 2] = -z;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusZForward) && rotation.ContainsFlag(LoadOptionsRotation.plusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = y;
					p[j + 1] = z;
					p[j + 2] = x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusZForward) && rotation.ContainsFlag(LoadOptionsRotation.minusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -y;
					p[j + 1] = z;
					p[j + 2] = -x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusZForward) && rotation.ContainsFlag(LoadOptionsRotation.plusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -x;
					p[j + 1] = z;
					p[j + 2] = y;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.plusZForward) && rotation.ContainsFlag(LoadOptionsRotation.minusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = x;
					p[j + 1] = z;
					p[j + 2] = -y;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusZForward) && rotation.ContainsFlag(LoadOptionsRotation.plusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -y;
					p[j + 1] = -z;
					p[j + 2] = x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusZForward) && rotation.ContainsFlag(LoadOptionsRotation.minusXUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = y;
					p[j + 1] = -z;
					p[j + 2] = -x;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusZForward) && rotation.ContainsFlag(LoadOptionsRotation.plusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = x;
					p[j + 1] = -z;
					p[j + 2] = y;
				}


			if (rotation.ContainsFlag(LoadOptionsRotation.minusZForward) && rotation.ContainsFlag(LoadOptionsRotation.minusYUp))
				for (int j = 0; j < p.Length; j += 3)
				{
					x = p[j + 0]; y = p[j + 1]; z = p[j + 2];
					p[j + 0] = -x;
					p[j + 1] = -z;
					p[j + 2] = -y;
				}
		}

		/// <summary>
		/// The extension is compared with its leading dot, without regard to case. ".lwo" and
		/// ".stl" share a mapping, and any unlisted extension gets the same mapping as ".ase".
		/// </summary>
		public LoadOptionsRotation GetDefaultRotation(string fileExtension)
		{
			if (fileExtension.ToLower() == ".lwo")
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.minusZForward;
			else if (fileExtension.ToLower() == ".ply")
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.plusZForward;
			else if (fileExtension.ToLower() == ".ase")
				return LoadOptionsRotation.plusZUp | LoadOptionsRotation.plusYForward;
			else if (fileExtension.ToLower() == ".stl")
				return LoadOptionsRotation.plusYUp | LoadOptionsRotation.minusZForward;
			else
				return LoadOptionsRotation.plusZUp | LoadOptionsRotation.plusYForward;
		}

		/// <summary>
		/// The abort handler is added on each call. Without an owner, a warning is logged and the
		/// form is shown on the calling thread. With an owner, Invoke shows it on the owner's
		/// thread and waits until that returns.
		/// </summary>
		public void ProgressForm_Show(EventHandler formProgress_AbortHandler)
		{
			if (formProgress != null)
			{
				formProgress.Abort += formProgress_AbortHandler;
				if (((Form)formProgress).Owner == null)
				{
					log4net.LogManager.GetLogger("ObjReader").Warn("FormProgress.Owner not set. Can not call invoke. Calling showDialog in current thread!");
					formProgress.Show();
					return;
				}

				((Form)formProgress).Owner.Invoke((MethodInvoker)(
					delegate()
					{
						formProgress.Show();
					}));
			}
		}

		/// <summary>
		/// Clearing the field after closing turns every later ProgressForm_ call into a no-op until
		/// FormProgress is set again.
		/// </summary>
		public void ProgressForm_Close()
		{
			if (formProgress != null)
			{
				formProgress.CloseForm();
				formProgress = null;
			}
		}

		public void ProgressForm_SetProgessTitle(string progressTitle)
		{
			if (formProgress != null)
				formProgress.SetProgessTitle(progressTitle);
		}

		public void ProgressForm_SetMessage(string message)
		{
			if (formProgress != null)
				formProgress.SetMessage(message);
		}

		public void ProgressForm_SetProgress(int percent)
		{
			if (formProgress != null)
				formProgress.SetProgress(percent);
		}
	}
}
