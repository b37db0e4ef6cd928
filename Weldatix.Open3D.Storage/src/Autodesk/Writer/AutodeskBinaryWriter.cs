/*
 * Adds a relative Seek from the current position that works only when the base stream is a
 * FileStream or MemoryStream. Any other stream type throws.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.Autodesk.Writer
{
	public class AutodeskBinaryWriter : BinaryWriter
	{
		public AutodeskBinaryWriter(Stream dataOut):base(dataOut)
		{
		}

		public void Seek(long length)
		{
			if (this.BaseStream as FileStream != null)
			{
				FileStream fs = this.BaseStream as FileStream;
				fs.Seek(length, SeekOrigin.Current);
				return;
			}
			else if (this.BaseStream as MemoryStream != null)
			{
				MemoryStream ms = this.BaseStream as MemoryStream;
				ms.Seek(length, SeekOrigin.Current);
				return;
			}
			throw new Exception("Unsupported stream type used to load a mesh.");
		}
	}
}
