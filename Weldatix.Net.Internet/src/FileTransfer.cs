/*
 * Callbacks for file transfers: a received file, the sender's outcome with an error text, and
 * per-part progress with part counts and bytes sent.
 */
namespace Weldatix.Net.Internet
{
    public delegate void FileTransferReceiverHandler(object sender, MessageConnection conn, string file);
    public delegate void FileTransferSenderHandler(FileTransferSender sender, MessageConnection conn, bool error, string errorDesc);
    public delegate void FileTransferSenderPartSendHandler(FileTransferSender sender, MessageConnection conn, int partNumber, int totalParts, int byteSended);
}
