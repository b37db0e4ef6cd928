/*
 * Growable big-endian byte buffer that ChunkNode writes into. Each Write method makes room, stores
 * its value most significant byte first at count and advances count; Buffer returns a copy of the
 * first count bytes.
 */
using System;

namespace Weldatix.Open3D.Storage.LWO.Writer
{
	/// <summary>
	/// Description of LWBinaryWriter.
	/// </summary>
	public class ByteArray
	{
		public byte[] buffer;
		public int count;
		public int Count{get{return count;}}
		public byte[] Buffer
		{
			get
			{
				byte[] b = new byte[count];
				for(int i=0;i<count;i++)
					b[i] = buffer[i];
				return b;
			}
		}
		public ByteArray(int size)
		{
			this.count = 0;
			buffer = new byte[size];
		}
		
		private void revbytes(byte[] bp, int elsize, int elcount)
		{ 
			/*
				=================
				revbytes
				=================
			*/
			byte[]	p;
			int  i = 0,j;
			byte	tmp;
			p = bp;
			
			if (elsize == 2)
				for (i = 0,j=1; elcount-- > 0 ; i+=2,j+=2) 
				{
					tmp = p[i];
					p[i] = p[j];
					p[j] = tmp;		
				}
			else
				for (  ; elcount-- > 0 ; ) 
				{
					for (j=i+elsize-1 ; i<j ; i++,j--)
					{
						tmp = p[i];
						p[i] = p[j];
						p[j] = tmp;
					}
					i += elsize >> 1;
				}
		}
		
		/// <summary>
		/// Grows to twice the needed size until more than addVal bytes are free; with count 30,
		/// addVal 4 and 32 bytes, the buffer becomes 68 bytes.
		/// </summary>
		void EnsureSize(int addVal)
		{
			while(count+addVal >= buffer.Length)
			{
				byte[] temp = new byte[(count+addVal)*2];
				for(int i=0;i<count;i++)
					temp[i] = buffer[i];
				buffer = temp;
			}
		}
		
		public void WriteUInt16(ushort val)
		{
			EnsureSize(2);
			buffer[count] = (byte)(val >> 8);
			buffer[count+1] = (byte)(val & 0x00FF);
			count += 2;
		}
		
		public void WriteInt16(short val)
		{
			EnsureSize(2);
			buffer[count] = (byte)(val >> 8);
			buffer[count+1] = (byte)(val & 0x00FF);
			count += 2;
		}
		
		public void WriteUInt32Full(uint val)
		{
			EnsureSize(4);
			byte[] tempBuff = BitConverter.GetBytes(val);
			buffer[count] = tempBuff[3];
			buffer[count+1] = tempBuff[2];
			buffer[count+2] = tempBuff[1];
			buffer[count+3] = tempBuff[0];
			count += 4;
		}
		
		/// <summary>
		/// Writes the four-byte index form: 0xFF, then the low 24 bits big-endian, so 65538 becomes
		/// FF 01 00 02; the top byte of val is dropped.
		/// </summary>
		public void WriteUInt32(uint val)
		{
			EnsureSize(4);
			byte[] tempBuff = BitConverter.GetBytes(val);
			buffer[count] = 255; //Sarà scritto come un 24bit..
			buffer[count+1] = tempBuff[2];
			buffer[count+2] = tempBuff[1];
			buffer[count+3] = tempBuff[0];
			count += 4;
		}
		
		public void WriteInt32(int val)
		{
			EnsureSize(4);
			byte[] tempBuff = BitConverter.GetBytes(val);
			buffer[count] = 255; //Sarà scritto come un 24bit..
			buffer[count+1] = tempBuff[2];
			buffer[count+2] = tempBuff[1];
			buffer[count+3] = tempBuff[0];
			count += 4;
		}
		
		/// <summary>
		/// Values below 0xFF00 take two bytes, so their first byte is never 0xFF; larger ones take
		/// the four-byte form, matching the reader's ReadIndex.
		/// </summary>
		public void WriteVariableInt(int val)
		{
			if(val<0xFF00)
				WriteUInt16((ushort)val);
			else
				WriteInt32(val);
		}
		
		public void WriteSingle(float val)
		{
			EnsureSize(4);
			byte[] tempBuff = BitConverter.GetBytes(val);
			buffer[count] = tempBuff[3];
			buffer[count+1] = tempBuff[2];
			buffer[count+2] = tempBuff[1];
			buffer[count+3] = tempBuff[0];
			count += 4;
		}
		
		/// <summary>
		/// Writes one byte per char, a terminating zero, and one more zero when needed to keep the
		/// total even: "ab" takes 4 bytes and "abc" also takes 4.
		/// </summary>
		public void WriteString(string str)
		{
			EnsureSize(str.Length+2);
			for(int i=0;i<str.Length;i++)
				buffer[count+i] = (byte)str[i];
			
			buffer[count+str.Length] = 0;
			count += str.Length+1;
			if((str.Length+1)%2 != 0)
			{
				buffer[count] = 0;
				count++; 
			}
		}
	}
}
