using System;
using System.Collections;

namespace Weldatix.Net.Internet.History
{
	/// <summary>
	/// Entry della storia dei messaggi di rete.
	/// </summary>
	public class MessageNetStatEntry
	{
		public DateTime MessageDate;
		public Type MessageClassType;
		public int MessageBytes;
		public float MessageCompressRatio;
		public NetMessageType MessageType;
		public NetMessageCodeType CodeType;
		
		public MessageNetStatEntry()
		{
			// La data corrente è quella di creazione dell'entry di storia
			MessageDate = DateTime.Now;
		}
	}

	/// <summary>
	/// Statistiche dei messaggi di rete.
	/// </summary>
	public class MessageNetStats
	{
		/// <summary>
		/// Last values follow only the latest Add; the averages cover just the entries still in
		/// history, at most maxHistoryLen.
		/// </summary>
		public long LastBytes = 0;
		public float LastCompressRatio = 0;
		public float AvgBytes = 0;
		public float AvgCompressRatio = 0;
		
		// Lunghezza dello storico in elementi
		private int maxHistoryLen = 10;
		
		// L'effettiva storia
		private ArrayList history = new ArrayList();
		// Numero totale di messaggi arrivati (anche se non presenti nella lista storica)
		public int TotalMessages = 0;
		// Numero totale di bytes (anche se non presenti nella lista storica)
		public long TotalBytes = 0;
		
		/// <summary>
		/// Costruttore della classe.
		/// </summary>
		public MessageNetStats()
		{
		}
		
		/// <summary>
		/// Aggiunge un messaggio alla storia dei messaggi connessi ad una rete
		/// </summary>
		/// <param name="msg"></param>
		public void Add(NetMessage msg)
		{
			MessageNetStatEntry entry = new MessageNetStatEntry();
			
			entry.MessageClassType = msg.GetType();
			entry.MessageBytes = msg.DataBufferLength;
			entry.MessageCompressRatio = msg.CompressRatio;
			entry.CodeType = msg.CodeType;
			entry.MessageType = msg.MessageType;
			
			// Blocco la lista
			lock(history) {
				// Se la lista è piena tolgo il primo elemento e ne aggiungo un altro
				if(history.Count >= maxHistoryLen) history.RemoveAt(0);
				// Aggiungo alla fine l'entry
				history.Add(entry);
			}

			// Aggiorno le statistiche dei messaggi
			TotalMessages++;
			// Totals include every message, also those later dropped from the rolling history.
			TotalBytes += entry.MessageBytes;
			
			LastBytes = entry.MessageBytes;
			LastCompressRatio = entry.MessageCompressRatio;
			
			// Ricalcolo la media di ingombro
			RebuildAverage();
		}
		
		/// <summary>
		/// Ricalcola la media di ingombro e il ratio di compressione
		/// sugli elementi presenti nella storia
		/// </summary>
		private void RebuildAverage()
		{
			// bytes is a long, so AvgBytes is a truncated integer mean: entries of 10 and 11 bytes
			// give 10.
			long bytes;
			float ratio;

			// Blocco la storia
			lock(history) {			
				// Inizializzo
				bytes = 0;
				ratio = 0;

				// Calcolo
				foreach(MessageNetStatEntry entry in history) {
					// Sommo i bytes
					bytes += entry.MessageBytes;
					// The ratio is weighted by size: 100 bytes at 0.5 and 300 at 0.9 give
					// (50+270)/400 = 0.8, not the plain mean 0.7.
					ratio += entry.MessageBytes*entry.MessageCompressRatio;
				}

				// Calcolo la media
				AvgBytes = bytes/history.Count;
				AvgCompressRatio = (float)(ratio/bytes);
			}
		}
	}
}
