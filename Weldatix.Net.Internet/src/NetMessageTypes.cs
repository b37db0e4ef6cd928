using Weldatix.Net.Internet.Serialization.IO;
using Weldatix.Net.Internet.Serialization;
using Weldatix.Net.Internet.Serialization.Surrogates;

namespace Weldatix.Net.Internet
{
    /// <summary>
    /// The protocol versions supported
    /// </summary>
    public enum ProtocolVersionType : byte
    {
        /// <summary>
        /// These are explicit values in a byte enum, written as the version without its dot, so
        /// v1_1 is 11.
        /// </summary>
        v1_0 = 10,
        v1_1 = 11
    }

    /// <summary>
    /// Tipo di rappresentazione interna del messaggio
    /// </summary>
    public enum NetMessageType
    {
        /// <summary>
        /// By implicit numbering, Request is 0 and Response is 1.
        /// </summary>
        Request,
        Response
    }
    /// <summary>
    /// Tipo di code utilizzato per rappresentare i dati binari
    /// </summary>
    public enum NetMessageCodeType : byte
    {
        /// <summary>
        /// Rappresentazione raw, nessuna compressione, nessuna cifratura
        /// </summary>
        Raw,
        /// <summary>
        /// Rappresentazione compressa, nessuna cifratura
        /// </summary>
        Compressed,
        /// <summary>
        /// Rappresentazione compressa e protetta
        /// </summary>
        CompressedProtected,
        /// <summary>
        /// Rappresentazione solo protetta
        /// </summary>
        Protected
    }

    /// <summary>
    /// codeType tells the handler whether buffer is raw, compressed, protected or both.
    /// </summary>
    public delegate void RawMessageCollectorEventHandler(
        int classID,
        int messageID,
        NetMessageType type,
        NetMessageCodeType codeType,
        byte[] buffer);
}
