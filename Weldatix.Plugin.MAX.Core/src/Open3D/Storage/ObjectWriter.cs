/*
 * Base class for mesh writers, driven by the public Save. A path containing '*' means one file per
 * layer: stale matching files are deleted first, then each layer, or only the modified ones, is
 * written to its own file and marked unmodified. Otherwise the whole mesh is written through a
 * stream, with a password, or through the path overload when SaveViaStream is false. Subclasses
 * override the protected overloads that match their mode.
 */
using System;
using System.IO;
using Weldatix.IO;

namespace Weldatix.Open3D.Storage
{
	public abstract class ObjectWriter
	{
		public static System.Globalization.CultureInfo en_cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en");

		public abstract ObjectFormat[] OutputFormats { get; }
		/// <summary>
		/// Chooses between the stream overloads and the path overloads in both the wildcard and the
		/// normal branch.
		/// </summary>
		public virtual bool SaveViaStream { get { return true; } }

		public ObjectWriter()
		{
		}

		//returns false on empty layer
		protected virtual bool Save(ObjectMesh obj, string filePath, ObjectFormat format, int layerId)
		{
			throw new Exception("Export each layer as separate file not implemented");
		}

		/// <summary>
		/// Writes only the layer with the given Id into the stream. The caller treats false as a
		/// missing layer and throws.
		/// </summary>
		protected virtual bool Save(ObjectMesh obj, Stream stream, ObjectFormat format, int layerId)
		{
			throw new Exception("Export each layer as separate file not implemented");
		}

		/// <summary>
		/// Used by the normal export. The base writes nothing to the stream.
		/// </summary>
		protected virtual void Save(ObjectMesh obj, Stream stream, ObjectFormat format, string password)
		{
		}

		protected virtual void Save(ObjectMesh obj, string filePath, ObjectFormat format)
		{
			throw new Exception("Not implemented");
		}

		public virtual void Save(ObjectMesh obj, string filePath, ObjectFormat format, bool saveOnlyModified, string password)
		{
			Stream s = null;

			//EXPORT EACH LAYER AS SEPARATE FILE
			if (filePath.Contains("*"))
			{
				//first delete the occurances of this filepath that will be rewritten, then recreate them using the export method
				System.Collections.Generic.List<string> kept = StorageManager.EachLayerAsSeparateFile_GetKeptFiles(obj, filePath, saveOnlyModified);
				try
				{
					// The wildcard in the file name serves as the search pattern, so every
					// existing per-layer file in the directory is considered.
					string[] existingFiles = Directory.GetFiles(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
					foreach (string existingFile in existingFiles)
					{
						if (kept.Contains(Path.GetFileName(existingFile)))
							continue;
						// Attributes are reset so that files marked read-only can still be
						// deleted.
						File.SetAttributes(existingFile, FileAttributes.Normal);
						FileSync.Delete(existingFile);
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger("ObjectWriter").Error(ex.ToString());
				}

				foreach (ObjectLayer layer in obj.Layers)
				{
					// When only modified layers are saved, files of unmodified layers are kept
					// above and are not rewritten.
					if (saveOnlyModified && !layer.Modified)//non salviamo se modificato = false
						continue;

					int layerId = layer.Id;
					// Layer Ids are assigned when a mesh is read from per-layer files, and -1
					// means none was set, so there is no file name to write to.
					if (layerId == -1)
						throw new Exception("Layer id not initialized for layer: " + layer.Name);

					string layerFile = StorageManager.EachLayerAsSeparateFile_GetLayerFile(filePath, layerId);

					if (SaveViaStream)
					{
						try
						{
							// FileMode.Create truncates an existing layer file. The password is
							// not passed on in this branch.
							s = FileSync.Open(layerFile, FileMode.Create, FileAccess.Write, FileShare.None);

							bool res = Save(obj, s, format, layerId);
							if (!res)
								throw new Exception("Layer not found: " + layerId);
						}
						finally
						{
							FileSync.Close(layerFile, s);
						}
					}
					else
						Save(obj, layerFile, format, layerId);

					// This is reached only after the layer has been written, so a layer whose
					// write threw stays modified.
					layer.Modified = false;
				}
			}


			//NORMAL EXPORT
			else if (SaveViaStream)
			{
				try
				{
					s = FileSync.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

					Save(obj, s, format, password);
				}
				finally
				{
					FileSync.Close(filePath, s);
				}
			}


			//OTHER
			else
				Save(obj, filePath, format);
		}
	}
}
