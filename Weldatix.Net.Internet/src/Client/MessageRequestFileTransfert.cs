/*
 * Tracks one file transfer in either direction. For a download, Process sends a FileSendRequest
 * carrying both paths and the ID; incoming header and part messages update progress and go to
 * FileTransferReceiver.Singleton. For an upload, Process starts a FileTransferSender whose
 * SendingPart event records each part and whose Ack replies trigger the progress update. Finited
 * ends the request. UpdateStats computes percent and average speed, then raises PartDone.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Weldatix.Net.Internet.Client
{
	public class MessageRequestFileTransfert : MessageRequest
	{
        private static log4net.ILog log = log4net.LogManager.GetLogger("MessageRequestFileTransfert");

        #region fields
		private string localFilePath;
		private string remoteFilePath;
		private bool isDownload;

		/// <summary>
		/// -1 means no part counted yet: a download header resets to it, and an upload Ack seen at
		/// -1 only starts the clock.
		/// </summary>
		private int currentPartNumber = -1;
		private int currentPartSize;
		private DateTime startTime;
		private int totalParts;
		private long sendBytes = 0;
		private float percent = 0f;
		private float bytePerSecondsAvd = 0f;

		private FileTransferSender sender = null;
		#endregion
		#region methods
		public string LocalFilePath {
			get { return localFilePath; }
		}
		public string RemoteFilePath {
			get { return remoteFilePath; }
		}
		public bool IsDownload {
			get { return isDownload; }
		}
		public float Percent { 
			get { return percent; }
		}
		public float BytePerSecondsAvd {
			get { return bytePerSecondsAvd; }
		}
		public long SendBytes { 
			get { return sendBytes; }
		}

		public event MessageRequestFileTransfertHandler PartDone;
		
		public MessageRequestFileTransfert(MessageContext context, int messageID) : base(context, messageID) {
		}
		/// <summary>
		/// The request's ID is taken from a newly constructed SystemMessage, and Process sends it
		/// along to identify the transfer.
		/// </summary>
		public MessageRequestFileTransfert(MessageContext context, string localFilePath, string remoteFilePath, bool isDownload, object stateObj) : base(context, new Weldatix.Net.Internet.Messages.SystemMessage().MessageID) {
			this.localFilePath = localFilePath;
			this.remoteFilePath = remoteFilePath;
			this.isDownload = isDownload;
			StateObj = stateObj;
		}
		public override void Process(MessageConnection conn) {
			ActionDone();
			if(isDownload)
				conn.Send(new Weldatix.Net.Internet.Messages.SystemMessage(Context.ContextGUID, Weldatix.Net.Internet.Messages.SystemMessageType.FileSendRequest, new string[] { localFilePath, remoteFilePath, MessageID + "" }));
			else {
				sender = new FileTransferSender(conn, localFilePath, remoteFilePath, MessageID);
				sender.Finited += new FileTransferSenderHandler(sender_Finited);
				sender.SendingPart += new FileTransferSenderPartSendHandler(sender_SendedingPart);
				sender.Start();
			}
		}
		public override void Receive(MessageConnection conn, NetMessage msg, bool closeConnection) {
			ActionDone();
			if(msg is Weldatix.Net.Internet.Messages.FilePartMessage) {
				Weldatix.Net.Internet.Messages.FilePartMessage ft = (Weldatix.Net.Internet.Messages.FilePartMessage)msg;
				if(isDownload) {
					if(ft.FileType == Weldatix.Net.Internet.Messages.FilePartMessageType.Header) {
						// A header arriving after parts were counted means the file is starting
						// again, so progress and the byte total restart from zero.
						if(currentPartNumber > 0) {
                            log.Warn("File is being resend: " + localFilePath);
							currentPartNumber = -1;
							sendBytes = 0;
						}
						totalParts = ft.TotalPart;
						startTime = DateTime.Now;
					} else if(ft.FileType == Weldatix.Net.Internet.Messages.FilePartMessageType.Part) {
						currentPartNumber = ft.PartNumber;
						currentPartSize = ft.FileBuffer.Length;
						UpdateStats(conn);
					}
					FileTransferReceiver.Singleton.Receive(conn, ft);
				} else {
					// The first Ack only starts the timer. Later Acks count the part that
					// sender_SendedingPart recorded.
					if(ft.FileType == Weldatix.Net.Internet.Messages.FilePartMessageType.Ack) {
						if(currentPartNumber != -1)
							UpdateStats(conn);
						else
							startTime = DateTime.Now;
					}
					sender.MessageReceived(ft);
				}
			}
		}
		/// <summary>
		/// A closed request always aborts the sender. Otherwise an upload retries: true is returned
		/// when the retry failed and the sender was aborted, false while the retry is running. A
		/// download has no sender and returns true.
		/// </summary>
		public override bool Abort() {
			if(closed) {
				if(sender != null)
					sender.Abort();
				return true;
			}
			else if(sender != null) {
				bool ret = sender.Retry();
				if(!ret)
					sender.Abort();
				return !ret;
			} else
				return true;
		}

		/// <summary>
		/// Both outcomes close the connection; the error path stores the description before State
		/// changes so listeners can read it.
		/// </summary>
		private void sender_Finited(FileTransferSender sender, MessageConnection conn, bool error, string errorDesc) {
			if(!error) {
				State = MessageRequestState.Ended;
				conn.Close();
			} else {
                if (errorDesc == null || errorDesc == "")
                    log.Error("Empty error descr");
				SetError(Weldatix.Net.Internet.Messages.ErrorMessageType.Generic, errorDesc);
				State = MessageRequestState.Error;
				conn.Close();
			}
		}

		/// <summary>
		/// Example: parts of 4096 bytes, third of 10 done after 2 seconds: sendBytes = 12288,
		/// percent = 100 × 3 / 10 = 30, speed = 12288 / 2 = 6144 bytes per second.
		/// </summary>
		public void UpdateStats(MessageConnection conn) {
			sendBytes += currentPartSize;
			percent = 100f * ((float)currentPartNumber / (float)totalParts);
			bytePerSecondsAvd = (float)((float)sendBytes / (float)DateTime.Now.Subtract(startTime).TotalSeconds);
			if(PartDone != null)
				PartDone(this, conn);
		}

		/// <summary>
		/// Only records the part; it is counted when its Ack arrives in Receive.
		/// </summary>
		private void sender_SendedingPart(FileTransferSender sender, MessageConnection conn, int partNumber, int totalParts, int byteSended) {
			this.totalParts = totalParts;
			currentPartNumber = partNumber;
			currentPartSize = byteSended;
		}
		public override string ToString() {
			return "FT  ID=" + MessageID + " loc=" + localFilePath + " rem=" + remoteFilePath + " (" + (isDownload ? "DW" : "UP") + ")";
		}
		#endregion

	}
}
