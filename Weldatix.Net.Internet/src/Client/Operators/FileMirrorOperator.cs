using System;
using System.IO;
using System.Management;
using Weldatix.Net.Internet.Client;

namespace Weldatix.Net.Internet.Client.Operators
{
	/// <summary>
	/// Gestione generica di un operatore che replichi file.
	/// </summary>
	public class FileMirrorOperator : MessageOperator
	{
		/// <summary>
		/// Evento da chiamare alla fine ogni file ricevuto.
		/// </summary>
		public event EventHandler PartArrived;

		// Percorso/nome file corrente.
		protected string currentFile;

		/// <summary>
		/// Il file corrente in copia (con percorso) o null.
		/// </summary>
		public string CurrentFile
		{
			get {
				return currentFile;
			}
		}

		// Numero totale di file da copiare.
		protected int totalFiles;

		/// <summary>
		/// Il numero totale di file da copiare.
		/// </summary>
		public int TotalFiles
		{
			get {
				return totalFiles;
			}
		}

		// Dimensione in byte di tutti i file da copiare.
		protected long totalBytes;

		/// <summary>
		/// Dimensione in byte di tutti i file da copiare.
		/// </summary>
		public long TotalBytes
		{
			get {
				return totalBytes;
			}
		}

		// Numero di file copiati.
		protected int currentFiles;

		/// <summary>
		/// Il numero di file copiati.
		/// </summary>
		public int CurrentFiles
		{
			get {
				return currentFiles;
			}
		}

		// Byte non tenuti in conto nella dimensione dei file; grazie a questo il PartMonitor alla fine e' sicuro che sono arrivati tutti i dati.
		protected long baseBytes;

		// Numero di byte copiati.
		protected long currentBytes;

		/// <summary>
		/// Il numero di byte copiati.
		/// </summary>
		public long CurrentBytes
		{
			get {
				return currentBytes;
			}
		}

		/// <summary>
		/// La percentuale di completamento sulla base delle
		/// informazioni di TotalBytes e CurrentBytes oppure
		/// TotalFiles e CurrentFiles.
		/// </summary>
		public float Percent {
			get
			{
				// When totalBytes is 0 the ratio falls back to file counts; if totalFiles is also
				// 0 the float division gives NaN, not an exception.
				if (totalBytes == 0) return (float)currentFiles / (float)totalFiles * 100;
				else return (float)currentBytes / (float)totalBytes * 100;
			}
		}

		// La velocita' in kB/s della copia.
		protected float avgSpeed;

		/// <summary>
		/// La velocita' media attuale in kB/s della copia o 0.
		/// </summary>
		public float AvgSpeed
		{
			get {
				return avgSpeed;
			}
		}

		/// <summary>
		/// Costruttore base dell'operatore FileMirror.
		/// </summary>
		public FileMirrorOperator()
		{
		}

		/// <summary>
		/// Verifica lo spazio libero, vero che e' possibile aggiungere <paramref name="size"/>
		/// byte nella radice del disco di esecuzione dell'applicazione.
		/// </summary>
		/// <param name="size">Byte da aggiungere allo zaino del disco attuale.</param>
		public bool CheckDiskSpace(long size)
		{
			try {
				string appDir = AppDomain.CurrentDomain.BaseDirectory;
				string[] appDirSplit = appDir.Split(Path.VolumeSeparatorChar);
				if (appDirSplit.Length == 0)
					return true;
				// Only a single-letter drive prefix is queried; paths without one, such as UNC
				// shares, skip the check and report enough space.
				if (appDirSplit[0].Length != 1)
					return true;

				// The WMI key needs the drive letter plus the colon, for example "C:", which the
				// Split removed.
				ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + appDirSplit[0] + ":\"");
				disk.Get();
	
				// FreeSpace is in bytes, so it compares directly with size.
				Int64 space = Convert.ToInt64(disk["FreeSpace"]);
				if(space < size) {
					return false;
				}
			}
			catch(Exception e) {
				// Any WMI or conversion failure is logged and treated as enough space, so the
				// check never blocks a copy by itself.
				log.Error(e.ToString());
			}
			return true;
		}

		#region Clear, Abort...
		/// <summary>
		/// Il reset al costruttore base.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			// baseBytes goes back to zero together with the totals, so a new transfer starts with
			// no hidden bytes counted.
			baseBytes = 0;
			avgSpeed = 0;
			totalFiles = 0;
			totalBytes = 0;
			currentFiles = 0;
			currentBytes = 0;
		}

		/// <summary>
		/// Reset per quando ci sono problemi di trasmissione.
		/// </summary>
		public override void Abort()
		{
			// Abort resets the same counters as Clear, then raises PartArrived so listeners see
			// the zeroed progress.
			base.Abort();
			baseBytes = 0;
			avgSpeed = 0;
			totalFiles = 0;
			totalBytes = 0;
			currentFiles = 0;
			currentBytes = 0;
			// The copy in currentFile is left unchanged by both Clear and Abort.
			if(PartArrived != null) PartArrived(this, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Utility per eseguire il fire dell'evento.
		/// </summary>
		protected void FirePartArrived()
		{
			if (PartArrived != null) PartArrived(this, EventArgs.Empty);
		}
	}
}
