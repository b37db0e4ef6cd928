/*
 * Declares a holder for a material list and a BinaryReader subclass that adds seeking relative to
 * the current position over file or memory streams.
 */
namespace Weldatix.Open3D.Storage.Autodesk
{
	internal class MatEntry
	{
		public System.Collections.ArrayList MatList;
		public MatEntry()
		{
			MatList = new System.Collections.ArrayList();
		}
	}
}
namespace Weldatix.Open3D.Storage.Autodesk
{
	using System;
	using System.IO;
	using Weldatix.Open3D.Storage;
	public class AutodeskBinaryReader : BinaryReader
	{
		public AutodeskBinaryReader(Stream dataIn) : base(dataIn)
		{
		}
        /// <summary>
        /// Moves the position by length bytes from where the reader stands, so a negative value
        /// steps back; a stream that is neither a FileStream nor a MemoryStream makes it throw.
        /// </summary>
        public void Seek(long length)
        {
            if (BaseStream is System.IO.FileStream)
            {
                FileStream fs = BaseStream as FileStream;
                fs.Seek(length, System.IO.SeekOrigin.Current);
            }
            else if (BaseStream is System.IO.MemoryStream)
            {
                MemoryStream ms = BaseStream as MemoryStream;
                ms.Seek(length, System.IO.SeekOrigin.Current);
            }
            else
            {
                throw new System.Exception("Unsupported stream type used to load a mesh.");
            }
        }
	}
}
