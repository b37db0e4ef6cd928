using System;
using System.IO;

namespace Weldatix.IO
{
	public class FileVersionManager
	{
		public FileVersionManager()
		{
		}

		/// <summary>
		/// Procedura di backup del file dell'asset.
		/// </summary>
		/// <param name="filePath"></param>
		[Obsolete("deve sparire è il wrapper dell'xdelta")]

		public static void BackupVersion(string filePath)
		{
			// Se esiste lo cancello
			if (File.Exists(filePath + "~"))
			{
				// Quando si crea un delta si rende readonly il backup, adesso per riscriverlo
				// devo togliergli questo attributo
				File.SetAttributes(filePath + "~", FileAttributes.Normal);
			}

			// Copia il file come backup
			Directory.SafeFileCopy(filePath, filePath + "~", true);

			// rendo readonly questo backup
			File.SetAttributes(filePath + "~", FileAttributes.ReadOnly);
		}

		/// <summary>
		/// Removes the delta always; the read-only backup is removed only when clearBackup is true.
		/// </summary>
		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		public static void ClearVersion(string filePath, bool clearBackup)
		{
			// Se esiste la versione (la cancello)
			if (File.Exists(filePath + XDelta.DeltaFileExtension))
			{
				File.Delete(filePath + XDelta.DeltaFileExtension);
			}

			if (clearBackup)
			{
				// Se esiste il backup (lo cancello)
				if (File.Exists(filePath + "~"))
				{
					// Quando si crea un delta si rende readonly il backup, per cancellarlo
					// devo togliergli questo attributo
					File.SetAttributes(filePath + "~", FileAttributes.Normal);
					File.Delete(filePath + "~");
				}
			}
		}

		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		/// <summary>
		/// Procedura di aggiornamento del file dell'asset.
		/// </summary>
		/// <param name="filePath"></param>
		public static void ComputeVersionDelta(string filePath)
		{
			// The backup is the file path with "~" added, so this compares the backup with the
			// current file.
			ComputeVersionDelta(filePath + "~", filePath);
		}

		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		public static void ComputeVersionDelta(string filePathOld, string filePathNew)
		{
			// Se esiste un precendente delta lo cancello
			if (File.Exists(filePathNew + XDelta.DeltaFileExtension))
			{
				File.Delete(filePathNew + XDelta.DeltaFileExtension);
			}

			// Aggiorna il delta (formato xdelta)
			if (XDelta.MakeDelta(filePathOld, filePathNew) == false)
			{
				// The tool's error text is added from XDelta.LastMessage.
				throw new Exception("error when compute delta " + XDelta.LastMessage);
			}
		}

		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		/// <summary>
		/// Procedura di controllo e versionamento
		/// </summary>
		/// <param name="filePath">path del file</param>
		public static void UpdateFileVersion(string filePath)
		{
			// Se esiste un precendente delta lo cancello
			if (File.Exists(filePath + XDelta.DeltaFileExtension))
			{
				File.Delete(filePath + XDelta.DeltaFileExtension);
			}

			// Se non c'è una versione precendente non mi serve aggiornare il file
			if (!File.Exists(filePath + "~"))
			{
				Directory.SafeFileCopy(filePath, filePath + "~", false);
				// rendo readonly questo backup
				File.SetAttributes(filePath + "~", FileAttributes.ReadOnly);
			}
			else
			{
				// Aggiorna il delta (formato xdelta)
				if (XDelta.MakeDelta(filePath) == false)
				{
					throw new Exception("error when compute delta " + XDelta.LastMessage);
				}
			}
		}

		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		/// <summary>
		/// Procedura che applica la patch dal formato xdelta al file in input
		/// aggiornandolo armonicamente con il proprio backup.
		/// </summary>
		/// <param name="oldFilePath">file su cui applicare il patch</param>
		/// <param name="deltaPath">path del delta</param>
		public static void PatchFile(string oldFilePath, string newFilePath, string deltaPath)
		{
			// Fails with an exception when the tool's exit code is not zero.
			if (XDelta.PatchFile(oldFilePath, newFilePath, deltaPath) == false)
			{
				throw new Exception("error when apply delta " + XDelta.LastMessage);
			}
		}

		[Obsolete("deve sparire è il wrapper dell'xdelta")]
		/// <summary>
		/// Procedura che applica la patch dal formato xdelta al file in input
		/// aggiornandolo armonicamente con il proprio backup.
		/// </summary>
		/// <param name="filePath">file su cui applicare il patch</param>
		/// <param name="deltaPath">path del delta</param>
		public static void PatchFile(string filePath, string deltaPath)
		{
			// Applica la patch xdelta
			if (XDelta.PatchFile(filePath, deltaPath) == false)
			{
				throw new Exception("error when apply delta " + XDelta.LastMessage);
			}
		}
	}
}
