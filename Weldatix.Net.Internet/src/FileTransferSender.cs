using System;
using Weldatix.Net.Internet.Messages;
using System.IO;
using System.Threading;

namespace Weldatix.Net.Internet
{
    // Oggetto che tranferisce in maniere seriale una lunga serie di parti di file ad un oggetto FileTransferReceiver
    // remoteSite
    // Esempio di utilizzo: Messenger.SendFile
    public class FileTransferSender
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger("FileTransferSender");

         // dimensione massima in byte della fileparte spedita
        public static readonly int MaxSplitSize = 262140;


        // id che identifica questo trasferimento di file
        private int messageID;
        public int MessageID
        {
            get { return messageID; }
        }
        // connessione utilizzata per trasferire i messaggi
        private MessageConnection conn;

        // variabili di stato relative al file da inviare
        string sourceFile;
        string destFile;
        // dimensione del file in byte
        long fileSize;
        // si potrebbe non conoscere il numero di parti che formano il file, in questo caso pero'
        // dovrebbe essere utilizzata una tecnica differente per trasferire il file
        int numParts;

        public long NumParts
        {
            get { return numParts; }
        }
        public long FileSize
        {
            get { return fileSize; }
        }
        // thread che esegue la spedizione delle parti di file
        Thread thread;
        // oggetto su cui il thread attende l'ack; resta valido anche dopo End e Abort, che azzerano thread
        readonly object ackLock = new object();
        // settato a false ferma la spedizione del file
        bool ancora = true;

        public event FileTransferSenderPartSendHandler SendingPart;
        public event FileTransferSenderHandler Finited;

        string errorDesc=null;

        // costruttore, ricorda di chiamare dopo il costruttore il metodo start
        public FileTransferSender(MessageConnection conn, string sourceFile, string destFile, int messageID)
        {
            this.conn = conn;
            this.sourceFile = sourceFile;
            this.destFile = destFile;
            this.messageID = messageID;
            // Stays subscribed to the connection for the life of this object. Sending begins only
            // when Start is called.
            conn.StateChanged += new EventHandler(conn_StateChanged);
        }

        string remoteMagicNumber=null;
        // inizia la spedizione del file
        public void Start()
        {
            
            
            // A restart waits for the running thread to stop, then sends again from the start.
            if (thread != null)
            {
                Thread running = thread;
                End();
                running.Join();
            }
            ancora = true;
            errorDesc = null;
            thread = new Thread(new ThreadStart(Run));

            thread.Name = "[" + thread.ManagedThreadId + "]FileTreansferSender";
            thread.Start();
        }

        int lastRetryPartNumberCount=0;
        int lastRetryPartNumber =-1;
        Messages.FilePartMessage currentFilePart = null;


        // ritrasmette un messaggio che non ha ricevuto conferma di ricezione
        // se allo stesso messaggio non e' stata data risposta vengono fatti 5 tentativi causando 5 eccezioni AckTimeoutException
        // Cmq lo FileTransferSender dopo i 3 tentativi interromper la trasmissione
        public bool Retry()
        {

            if (lastRetryPartNumber != currentFilePart.PartNumber)
            {
                lastRetryPartNumber = currentFilePart.PartNumber;
                lastRetryPartNumberCount = 0;
            }
            lastRetryPartNumberCount++;


            log.Warn("File send timeout, retry " + currentFilePart.PartNumber + "(" + sourceFile + "->" + destFile + ") attempt " + lastRetryPartNumber + "/" + lastRetryPartNumberCount);

            if (lastRetryPartNumberCount >= 5) return false;

            conn.Send(currentFilePart);
            return true;
        }

        // interrompe la spedizione
        public void Abort()
        {
            try
            {
                // Setting errorDesc makes Finited report this stop as an error.
                errorDesc = "Aborted";
                ancora = false;

                // notifichiamo l'arrivo dell'ack al thread
                lock (ackLock)
                {
                    Monitor.Pulse(ackLock);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            thread = null;
        }


        // interrompe la spedizione
        public void End()
        {
            try
            {
                ancora = false;
                // notifichiamo l'arrivo dell'ack al thread
                lock (ackLock)
                {
                    Monitor.Pulse(ackLock);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            thread = null;
        }


        #region Run
        /// <summary>
        /// Runs on its own thread. It sends a header message, then parts 1..numParts one at a time,
        /// waiting for each ack. It repeats the whole file up to three times until the remote hash
        /// matches, then raises Finited exactly once.
        /// </summary>
        void Run()
        {
            FileStream file = null;

            try
            {
                

                if (File.Exists(sourceFile))
                {
                    fileSize = new FileInfo(sourceFile).Length;
                    // Rounds up: 600000 bytes gives 600000/262140 = 2 full parts plus a 75720-byte
                    // remainder, so 3 parts. An empty file gives 0 parts, and only the header is
                    // sent.
                    numParts = (int)(fileSize / MaxSplitSize);
                    // The cast to long keeps the product from overflowing int once numParts
                    // exceeds 8192 (8193 * 262140 = 2147713020).
                    long lunghezzaInt = (long)numParts * MaxSplitSize;
                    if (fileSize > lunghezzaInt) numParts++;
                    int numBytes = 0;
                    byte[] data = new byte[MaxSplitSize];

                    // equalization code
                    bool magicNumberOK = false;
                    int cont = -1;
                    for (int cicliResendFile = 0; cicliResendFile < 3; cicliResendFile++)
                    {
                        // The per-part retry counter restarts with every whole-file resend.
                        lastRetryPartNumber = -1;
                        lastRetryPartNumberCount = 0;

                        log.Debug("Begin send file: " + sourceFile + "->" + destFile + " (" + fileSize + "," + numParts + ")");

                        
                        try
                        {
                            // The file is reopened on every resend, so reading starts again from
                            // the first byte.
                            file = Weldatix.IO.FileSync.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                            // The step with cont == -1 sends the header message with size and part
                            // count. Data parts are numbered cont + 1, starting from 1.
                            for (cont = -1; cont < numParts && ancora; cont++)
                            {
                                if (cont == -1)
                                {
                                    currentFilePart = new FilePartMessage(messageID, destFile, fileSize, numParts);
                                }
                                else
                                {
                                    // questa legge non dovrebbe mai fallire...
                                    numBytes = file.Read(data, 0, MaxSplitSize);

                                    // The buffer is reused for every part. Only the first numBytes
                                    // bytes belong to this part, which is fewer than MaxSplitSize
                                    // on the last part.
                                    currentFilePart = new FilePartMessage(messageID, cont + 1, data, numBytes);
                                    if (SendingPart != null)
                                        SendingPart(this, conn, cont + 1, numParts, numBytes);
                                }


                                // mettiamo il thread in attesa della ricezione dell'ack per questo messaggio
                                // (si spedisce dentro il lock, cosi' un ack veloce non arriva prima della Wait)
                                lock (ackLock)
                                {
                                    conn.Send(currentFilePart);
                                    // Woken by MessageReceived, End or Abort; an End or Abort that
                                    // came before the lock is not waited for. After 62 s without a
                                    // pulse this cycle stops, and the hash check still runs.
                                    if (ancora && !Monitor.Wait(ackLock, 62000))
                                    {
                                        log.Error("Wait for send ack timeout");
                                        // qui in realta non dovrebbe mai arrivare perche' FileTransferSenderPartner fa lui un timeout
                                        // there was no response
                                        break;
                                    }
                                }
                            }

                        }
                        finally
                        {
                            Weldatix.IO.FileSync.Close(sourceFile, file);
                            file = null;
                        }


                        // When no ack carried a hash, the transfer counts as verified; one stopped
                        // before its last part (ack timeout, lost connection) is reported as an error.
                        if (remoteMagicNumber == null)
                        {
                            magicNumberOK = true;
                            if (cont < numParts && errorDesc == null)
                                errorDesc = "Transfer stopped at part " + (cont + 1) + "/" + numParts + ": " + sourceFile;
                        }
                        else
                        {
                            // If the file is not present in the hashing info, the directory is
                            // listed and searched by name. Otherwise its stored info is refreshed
                            // from the current file before the hash is read.
                            DirInfoFile file2 = new DirInfoFile(Path.GetDirectoryName(sourceFile), Path.GetFileName(sourceFile));
                            if (!file2.isPresent)
                            {
                                var dirInfo = new DirInfo(Path.GetDirectoryName(sourceFile), "*.*", "");
                                foreach (DirInfoFile file3 in dirInfo)
                                {
                                    if (file3.Name == Path.GetFileName(sourceFile))
                                    {
                                        file2 = file3;
                                        break;
                                    }
                                }
                            }
                            else file2.CheckAndChange(new FileInfo(sourceFile));

                            var hashCode = file2.HashCode;
                            if (hashCode == remoteMagicNumber) magicNumberOK = true;
                        }


                        if (magicNumberOK)
                        {
                            break;
                        }
                        else
                        {
                            log.Warn("Bad maginc number. File " + sourceFile + " will be resended " + (cicliResendFile+1) + "/3");
                        }

                    }

                    // The error flag passed to Finited is true only when errorDesc is non-empty,
                    // which Abort and a transfer stopped before its end set.
                    if (magicNumberOK)
                    {
                        log.Debug("End send file: " + ((errorDesc != null) ? errorDesc : ""));
                        if (Finited != null)
                            Finited(this, conn, errorDesc != null && errorDesc != "", (errorDesc != null) ? errorDesc : "");
                    }
                    else
                    {
                        log.Error("Cannot send file: " + ((errorDesc != null) ? errorDesc : ""));
                        if (Finited != null)
                            Finited(this, conn, true, "Cannot send file: " + sourceFile);
                    }


                }
                else
                {
                    log.Error("File not found : " + sourceFile);
                    if (Finited != null) 
                        Finited(this, conn, true, "File not found : " + sourceFile);
                }

            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                // A failing Finited handler is only logged, so nothing escapes the worker thread.
                try
                {
                    if (Finited != null) 
                        Finited(this, conn, true, e.ToString());
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }
            }
        }
        #endregion


        public void MessageReceived(FilePartMessage fileMsg)
        {
            if
                (
                   fileMsg.MessageID == messageID &&
                   fileMsg.MessageType == NetMessageType.Response &&
                   fileMsg.FileType == FilePartMessageType.Ack
                )
            {
                // A negative part number is accepted as an ack whatever part is current. Any other
                // mismatch is only logged, and the sender keeps waiting.
                if (fileMsg.PartNumber == currentFilePart.PartNumber || fileMsg.PartNumber < 0)
                {
                    // The hash from the remote side is kept for the check after the whole file has
                    // been sent.
                    if (fileMsg.FileHasher != null)
                        remoteMagicNumber = Hasher.FileHasher.Singleton.GetHashInNumberList(fileMsg.FileHasher);

                    // notifichiamo l'arrivo dell'ack al thread
                    lock (ackLock)
                    {
                        Monitor.Pulse(ackLock);
                    }
                }
                else
                {
                    log.Warn("Receive bad file number: " + fileMsg.PartNumber + " not " + currentFilePart.PartNumber);
                }
            }
        }


        void conn_StateChanged(object sender, EventArgs e)
        {
            // Any state other than Connected stops the transfer.
            if (((MessageConnection)sender).State != MessageConnectionState.Connected)
            {
                End();
            }
        }

    }
}
