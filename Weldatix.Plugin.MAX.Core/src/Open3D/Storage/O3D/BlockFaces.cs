/*
 * Stores a flat array of face indices as a count followed by one ReadV/WriteV encoded value per
 * entry, read by BlockLayer as three indices per triangle.
 */
using System;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockFaces : O3dBlock
	{
		private int[] faces;
		private bool findError = false;
		public bool FindError
		{
			get { return findError; }
			set { findError = value; }
		}

		public int[] Faces { get { return faces; } }


		public BlockFaces(byte version)
			: base(BlockType.Faces, version)
		{
		}


		public BlockFaces(int[] faces)
			: base(BlockType.Faces, 1)
		{
			this.faces = faces;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			Stream stream = reader.BaseStream;
			long targetPosition = reader.BaseStream.Position + len;

			// read count
			int count = reader.ReadInt32();
			// A count larger than the bytes left before the block end is rejected before the array
			// is allocated.
			if (count < 0 || count > targetPosition - stream.Position)
				throw new InvalidDataException("Invalid faces count: " + count);
			faces = new int[count];
			for (int i = 0; i < count; i++)
			{
				// Once decoding has run past the block end the loop stops, and the remaining
				// entries keep their default of zero.
				if (stream.Position > targetPosition)
				{
					// find a track error reading faces
					break;
				}
				faces[i] = ReadV(reader);
			}

			// An overrun is repaired by seeking back to the block end and setting FindError, which
			// BlockLayer turns into an exception or an integrity pass depending on stopOnError.
			if (reader.BaseStream.Position > targetPosition)
			{
				log.Error("Find faces error: wait " + targetPosition + " find " + reader.BaseStream.Position);
				log.Error("Force position");
				reader.BaseStream.Position = targetPosition;
				findError = true;
			}
		}

		protected override void OnWrite()
		{
			writer.Write((UInt32)faces.Length);
			for (int i = 0; i < faces.Length; i++)
			{
				WriteV(faces[i]);
			}
		}

	} // class BlockFaces

} // namespace
