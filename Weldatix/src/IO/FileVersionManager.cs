using System;
using System.IO;

namespace Weldatix.IO
{
	/// <summary>
	/// Keeps one read-only backup at filePath + "~" and one delta at filePath +
	/// XDelta.DeltaFileExtension.
	/// </summary>
	public class FileVersionManager
	{
		public FileVersionManager()
		{
		}

		/// <summary>
		/// The previous backup is left read-only, so it is reset to Normal before being
		/// overwritten, then made read-only again.
		/// </summary>
		public static void BackupVersion(string filePath)
		{
			// Se il vecchio file di backup esiste lo rendo sovrascrivibile
			if(File.Exists(filePath + "~"))
			{
				// Rimuovo attributi di sola lettura
				File.SetAttributes(filePath + "~", FileAttributes.Normal);
			}
			// Copio
			Directory.SafeFileCopy(filePath, filePath + "~", true); // bool over!

			// Imposto l'attributo si sola lettura
            File.SetAttributes(filePath + "~", FileAttributes.ReadOnly);
		}

		/// <summary>
		/// The delta is always removed. The backup is removed only when clearBackup is true.
		/// Missing files are skipped.
		/// </summary>
		public static void ClearVersion(string filePath, bool clearBackup)
		{
			// Rimuovo il delta
			if(File.Exists(filePath + XDelta.DeltaFileExtension))
			{
				File.Delete(filePath + XDelta.DeltaFileExtension);
			}

			// Rimuovo il file old se necessario
			if(clearBackup && File.Exists(filePath + "~"))
			{
				File.SetAttributes(filePath + "~", FileAttributes.Normal);
				File.Delete(filePath + "~");
			}
		}

		/// <summary>
		/// Calcola tra old ~ e new un delta
		/// </summary>
		/// <param name="filePath"></param>
		public static void ComputeVersionDelta(string filePath)
		{
			// Compares the "~" backup (old) against the current file (new).
			ComputeVersionDelta(filePath + "~", filePath);
		}

		/// <summary>
		/// Comuta il delta tra old e new
		/// </summary>
		/// <param name="filePathOld"></param>
		/// <param name="filePathNew"></param>
		public static void ComputeVersionDelta(string filePathOld, string filePathNew)
		{
			// The old delta is removed first, so no delta from an earlier run remains if MakeDelta
			// fails.
			if(File.Exists(filePathNew + XDelta.DeltaFileExtension))
			{
				File.Delete(filePathNew + XDelta.DeltaFileExtension);
			}
			if(!XDelta.MakeDelta(filePathOld, filePathNew))
			{
				throw new Exception("error when compute delta " + XDelta.LastMessage);
			}
		}

		/// <summary>
		/// Aggiorna un file alla versione corrente se il delta corrisponde
		/// Altrimenti ignora
		/// </summary>
		/// <param name="filePath"></param>
		public static void UpdateFileVersion(string filePath)
		{
			// Se il file delta esiste lo elimino
			if(File.Exists(filePath + XDelta.DeltaFileExtension))
			{
				File.Delete(filePath + XDelta.DeltaFileExtension);
			}

			// Se il backup non esiste creo il backup e termino
			if(!File.Exists(filePath + "~"))
			{
				// On the first call for a file, only a read-only backup is made and no delta is
				// computed. Later calls compute the delta.
				Directory.SafeFileCopy(filePath, filePath + "~", false);
				File.SetAttributes(filePath + "~", FileAttributes.ReadOnly);
				return;
			}
			// Calcolo il delta e in caso di errori sollevo un'eccezione
			if(!XDelta.MakeDelta(filePath))
			{
				throw new Exception("error when compute delta " + XDelta.LastMessage);
			}
		}

		/// <summary>
		/// Applica un delta ad un file sorgente
		/// </summary>
		/// <param name="oldFilePath"></param>
		/// <param name="newFilePath"></param>
		/// <param name="deltaPath"></param>
		public static void PatchFile(string oldFilePath, string newFilePath, string deltaPath)
		{
			// Failures surface as a plain Exception carrying XDelta.LastMessage.
			if(!XDelta.PatchFile(oldFilePath, newFilePath, deltaPath)) 
			{
				throw new Exception("error when apply delta " + XDelta.LastMessage);
			}
		}

		/// <summary>
		/// Applica un delta a file corrente
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="deltaPath"></param>
		public static void PatchFile(string filePath, string deltaPath)
		{
			if(!XDelta.PatchFile(filePath, deltaPath)) 
			{
				throw new Exception("error when apply delta " + XDelta.LastMessage);
			}
		}
	}
}
