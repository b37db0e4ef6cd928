using System;
using System.Collections;
using System.IO;
using log4net;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet
{
    public class FileTransferReceiver
    {
        protected static ILog log = LogManager.GetLogger("FileTransferReceiver");
        private static FileTransferReceiver singleton = null;
        
        public static FileTransferReceiver Singleton
        {
            get
            {
                if (singleton == null) singleton = new FileTransferReceiver();
                return singleton;
            }
        }
        
		private Hashtable entryMap;
				
		/// <summary>
		/// Evento sollevato al termine della ricezione di un file
		/// </summary>
		public event FileTransferReceiverHandler Received;
        
        private FileTransferReceiver()
        {
			entryMap = new Hashtable();
        }

		//ricezione
		public void Receive(MessageConnection conn, FilePartMessage msg){
			
			//se msg.FileType == Ack non faccio nulla
			if(msg.FileType == FilePartMessageType.Ack)
				return;
			
			FileTransferReceiverEntry entry = (FileTransferReceiverEntry)entryMap[conn.Session + "_" + msg.MessageID];
			
			
			if(msg.FileType == FilePartMessageType.Header){
				//se ho una entry con messaggio Header uguale la chiudo
				if(entry != null){
					entry.Close();
					entryMap.Remove(conn.Session + "_" + msg.MessageID);	
				}
				
				entry = new FileTransferReceiverEntry(msg);
				entryMap[conn.Session + "_" + msg.MessageID] = entry; 
			}
			else if(msg.FileType == FilePartMessageType.Part){
				if(entry == null)
					return;
				entry.ReceivePart(msg);	
			}

			//se 0 parti creo il file e CHIUDO IL FILE!
			if(entry.Header.TotalPart == msg.PartNumber && msg.PartNumber == 0){
				FileStream fsDest = File.Create(entry.Header.DestPath);
				fsDest.Close();
			}

			try{
				//se sono arrivato alla fine chiamo l'evento
				if(entry.Header.TotalPart == msg.PartNumber && Received != null)
					Received(this, conn, entry.Header.DestPath);
			}
			catch(Exception ex){
				log.Error(ex.ToString());	
			}
			
			//libero spazio
			if(entry.Header.TotalPart == msg.PartNumber){

				entryMap.Remove(conn.Session + "_" + msg.MessageID);	
				
				//mando l'ack finale
				conn.Send(new FilePartMessage(msg.MessageID, msg.PartNumber, Weldatix.Net.Internet.Hasher.FileHasher.Singleton.GetHash(entry.Header.DestPath)));
			}
			else
				//mando l'ack
				conn.Send(new FilePartMessage(msg.MessageID, msg.PartNumber));
		}
    }
}
