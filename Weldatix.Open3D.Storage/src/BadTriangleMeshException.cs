/*
 * Exception that carries only a message, passed to System.Exception.
 */
using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
	public class BadTriangleMeshException : System.Exception
	{
		public BadTriangleMeshException(string message) : base(message)
		{ }
	}
}
