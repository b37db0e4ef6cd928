/*
 * Exception types for database errors and stored-procedure failures; neither adds members.
 */
using System;

namespace Weldatix.Data
{
	public class DBException : Exception
	{
		public DBException(string msg) : base(msg)
		{}
	}

	public class SpFailureException : Exception
	{
		public SpFailureException()
		{}
	}
}
