using System;

namespace Weldatix.Net.Internet
{
    /// <summary>Errore del protocollo a messaggi.</summary>
    public class MessageException : Exception
    {
        public MessageException(string message) : base(message)
        {
        }
    }
}
