using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using log4net;
using Weldatix.IO;

namespace Weldatix.Open3D.Storage
{
	public abstract class ObjectWriter
	{
		public ObjectWriter()
		{
		}
		
		public abstract ObjectFormat[] OutputFormats
		{
			get;
		}
		
		protected virtual bool Save(ObjectMesh obj, System.IO.Stream stream, ObjectFormat format, int layerId)
		{
			throw new Exception("Export each layer as separate file not implemented");
		}

		protected virtual void Save(ObjectMesh obj, System.IO.Stream stream, ObjectFormat format)
		{
		}

		/// <summary>
		/// A path containing '*' means one file per layer. Every file matching the pattern is
		/// deleted first, but with saveOnlyModified those of the unmodified layers stay, and each
		/// layer to save is then written to its own file.
		/// </summary>
		public void Save(ObjectMesh obj, string filePath, ObjectFormat format, bool saveOnlyModified)
		{
			Stream stream = null;
			if (filePath.Contains("*"))
			{
				#region Cancello tutti i vecchi file 3ds
				// delete all 3ds layer files but those of the layers that are not saved
				List<string> kept = StorageManager.EachLayerAsSeparateFile_GetKeptFiles(obj, filePath, saveOnlyModified);
				try
				{
					string[] files = System.IO.Directory.GetFiles(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
					foreach (string fn in files)
					{
						if (kept.Contains(Path.GetFileName(fn)))
							continue;
						// Clears read-only and other attributes so the delete does not fail on
						// them.
						File.SetAttributes(fn, FileAttributes.Normal);
						FileSync.Delete(fn);
					}
				}
				catch (Exception error)
				{
					LogManager.GetLogger("ObjectWriter").Error(error.ToString());
				}
				#endregion
				// save all layers each in a separate file
				foreach (ObjectLayer layer in obj.Layers)
				{
					if (saveOnlyModified == false || layer.Modified)
					{
						int id = layer.Id;
						// An id of -1 means the layer was never assigned an id; such a layer
						// cannot be mapped to a file name.
						if (id == -1)
						{
							throw new Exception("Layer id not initialized for layer: " + layer.Name);
						}
						string layerFile = StorageManager.EachLayerAsSeparateFile_GetLayerFile(filePath, id);
						try
						{
							stream = FileSync.Open(layerFile, FileMode.Create, FileAccess.Write, FileShare.None);
							bool found = Save(obj, stream, format, id);
							if (found == false)
							{
								throw new Exception("Layer not found: " + id);
							}
						}
						finally
						{
							FileSync.Close(layerFile, (FileStream)stream);
						}
						// The flag is cleared only after that layer's file has been written
						// without an exception.
						layer.Modified = false;
					}
				}
			}
			else
			{
				try
				{
					stream = FileSync.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
					Save(obj, stream, format);
				}
				finally
				{
					FileSync.Close(filePath, (FileStream)stream);
				}
			}
		}
	}
}
