/*
 * Growable byte buffer. buffer is the capacity and count is the number of bytes used. Writes
 * append at count, and integers go low byte first. The Buffer property returns a copy trimmed to
 * count bytes.
 */
using System;
using System.Text;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Autodesk.Writer
{
	public class ByteArray
	{
		public byte[] buffer;
		public int count;

		public int Count
		{
			get
			{
				return this.count;
			}
		}

		public byte[] Buffer
		{
			get
			{
				byte[] nb = new byte[this.count];
				for (int n = 0; n < this.count; n++)
				{
					nb[n] = this.buffer[n];
				}
				return nb;
			}
		}

		public ByteArray(int size)
		{
			this.count = 0;
			this.buffer = new byte[size];
		}

		/// <summary>
		/// Grows until at least one spare byte remains after the write. With capacity 32 and count
		/// 31, adding 4 gives 35, which is not below 32, so the new capacity is 70.
		/// </summary>
		private void EnsureSize(int addVal)
		{
			while (this.count + addVal >= this.buffer.Length)
			{
				byte[] nb = new byte[(this.count + addVal) * 2];
				for (int n = 0; n < this.count; n++)
				{
					nb[n] = this.buffer[n];
				}
				this.buffer = nb;
			}
		}

		public void WriteByte(byte val)
		{
			this.EnsureSize(1);
			this.buffer[this.count] = (byte)(val & 0xff);
			this.count++;
		}

		public void WriteUInt16(UInt16 val)
		{
			this.EnsureSize(2);
			this.buffer[this.count + 1] = (byte)(val >> 8);
			this.buffer[this.count] = (byte)(val & 0xff);
			this.count += 2;
		}

		public void WriteInt16(short val)
		{
			this.EnsureSize(2);
			this.buffer[this.count + 1] = (byte)(val >> 8);
			this.buffer[this.count] = (byte)(val & 0xff);
			this.count += 2;
		}

		/// <summary>
		/// BitConverter bytes follow the host byte order, and they are stored in that order.
		/// </summary>
		public void WriteUInt32Full(UInt32 val)
		{
			this.EnsureSize(4);
			byte[] b = BitConverter.GetBytes(val);
			this.buffer[this.count + 3] = b[3];
			this.buffer[this.count + 2] = b[2];
			this.buffer[this.count + 1] = b[1];
			this.buffer[this.count] = b[0];
			this.count += 4;
		}

		public void WriteUInt32(UInt32 val)
		{
			this.EnsureSize(4);
			byte[] b = BitConverter.GetBytes(val);
			this.buffer[this.count + 3] = b[3];
			this.buffer[this.count + 2] = b[2];
			this.buffer[this.count + 1] = b[1];
			this.buffer[this.count] = b[0];
			this.count += 4;
		}

		public void WriteInt32(int val)
		{
			this.EnsureSize(4);
			byte[] b = BitConverter.GetBytes(val);
			this.buffer[this.count + 3] = b[3];
			this.buffer[this.count + 2] = b[2];
			this.buffer[this.count + 1] = b[1];
			this.buffer[this.count] = b[0];
			this.count += 4;
		}

		public void WriteSingle(float val)
		{
			this.EnsureSize(4);
			byte[] b = BitConverter.GetBytes(val);
			this.buffer[this.count] = b[0];
			this.buffer[this.count + 1] = b[1];
			this.buffer[this.count + 2] = b[2];
			this.buffer[this.count + 3] = b[3];
			this.count += 4;
		}

		/// <summary>
		/// Each character becomes its low 8 bits, followed by a zero terminator, so count grows by
		/// the length plus 1.
		/// </summary>
		public void WriteString(string str)
		{
			this.EnsureSize(str.Length + 2);
			for (int n = 0; n < str.Length; n++)
			{
				this.buffer[this.count + n] = (byte)str[n];
			}
			this.buffer[this.count + str.Length] = 0;
			this.count += str.Length + 1;
		}
	}
}
