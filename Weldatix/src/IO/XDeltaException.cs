using System;

namespace Weldatix.IO
{
    /// <summary>
    /// Exception sollevata da un errore di computazione XDelta
    /// </summary>
    public class XDeltaException : Exception
	{
		/// <summary>
		/// Takes only a message. No inner exception is kept.
		/// </summary>
		public XDeltaException(string msg) : base(msg)
		{
		}
	}
}
