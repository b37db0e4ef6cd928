/*
 * Rebuilds one incoming file from numbered FilePartMessage parts. Part 1 creates DestPath plus
 * ".part", and each later part is appended to it. After the part numbered TotalPart, the temporary
 * file replaces DestPath. Parts must arrive in order; a repeat of the latest part is ignored and
 * any other gap throws.
 */
using System.IO;
using Weldatix.Net.Internet.Messages;
using log4net;
using Weldatix.IO;

namespace Weldatix.Net.Internet
{
	internal class FileTransferReceiverEntry
	{
		protected static ILog log = LogManager.GetLogger("FileTransferReceiverEntry");

		/// <summary>
		/// Starts at 0, so the first accepted part number is 1.
		/// </summary>
		private int lastPart;

		private FilePartMessage header;

		public FilePartMessage Header {
			get { return header; }
		}

		public FileTransferReceiverEntry(FilePartMessage header) {
			this.header = header;
			lastPart = 0;
		}

		public void ReceivePart(FilePartMessage part) {
			if (part.PartNumber == lastPart)
			{
				log.Warn("Receive samepart number, skip " + header.DestPath + " " + part.PartNumber + "/" + header.TotalPart);
				return;
			}
			// With lastPart 3, part 4 is written; part 3 is skipped above, and part 2 or 5 throws.
			if (part.PartNumber != lastPart+1)
				throw new MessageException("Bad file part number " + header.DestPath + " " + part.PartNumber + "/" + header.TotalPart + " last part: " + lastPart);
			lastPart = part.PartNumber;
			FileStream fileStream = null;
			try
			{
				if (lastPart == 1) {
					log.Debug("Write file: " + header.DestPath + " (" + header.FileLength + ")");
					fileStream = FileSync.Open(header.DestPath + ".part", FileMode.Create, FileAccess.Write, FileShare.Read);
				}
				else
					fileStream = FileSync.Open(header.DestPath + ".part", FileMode.Append, FileAccess.Write, FileShare.Read);
				fileStream.Write(part.FileBuffer, 0, part.FileBuffer.Length);
			}
			finally
			{
				// The stream is closed after every part, so no handle stays open between messages.
				FileSync.Close(header.DestPath + ".part", fileStream);
				fileStream = null;
			}
			if (part.PartNumber == header.TotalPart) {
				// File.Move throws if the destination exists, so any old file is deleted first.
				if (System.IO.File.Exists(header.DestPath)) File.Delete(header.DestPath);
				System.IO.File.Move(header.DestPath + ".part", header.DestPath);
			}
		}

		/// <summary>
		/// Does nothing; nothing stays open between parts.
		/// </summary>
		public void Close() {
		}

	}
}
