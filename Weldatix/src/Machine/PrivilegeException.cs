using System;

namespace Weldatix.Machine
{
	/// <summary>
	/// The exceptions for process stuff.
	/// </summary>
	public class PrivilegeException : Exception
	{
		/// <summary>
		/// The default exception.
		/// </summary>
		public PrivilegeException()
			:base()
		{
		}

		/// <summary>
		/// The exception provided by someone else.
		/// </summary>
		public PrivilegeException(string message)
			:base(message)
		{
		}

	}
}
