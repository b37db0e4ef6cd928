using System;
using System.IO;

namespace Weldatix.Open3D.Storage.LWO.Writer
{
	/// <summary>
	/// Estende la classe standard Memory Stream aggiundendo la possibilità di scrivere su chunk specifici
	/// </summary>
	public class LWMemoryStream : System.IO.MemoryStream
	{
		public void WriteUInt16(ushort val)
		{
			this.WriteByte((byte)(val >> 8));
			this.WriteByte((byte) (val & 0x00FF));
		}
		
		public void WriteInt16(short val)
		{
			this.WriteByte((byte)(val >> 8));
			this.WriteByte((byte) (val & 0x00FF));
		}

		public void WriteUInt32Full(uint val)
		{
			byte[] tempBuff = BitConverter.GetBytes(val);
			this.WriteByte(tempBuff[3]);	
			this.WriteByte(tempBuff[2]);	
			this.WriteByte(tempBuff[1]);	
			this.WriteByte(tempBuff[0]);
		}
		
		public void WriteUInt32(uint val)
		{
			byte[] tempBuff = BitConverter.GetBytes(val);
			// Same layout as ByteArray.WriteUInt32: a 255 marker and the low 24 bits, big-endian.
			this.WriteByte(255);		//Sarà scritto come un 24bit..
			this.WriteByte(tempBuff[2]);	
			this.WriteByte(tempBuff[1]);	
			this.WriteByte(tempBuff[0]);
		}
		
		public void WriteInt32(int val)
		{
			byte[] tempBuff = BitConverter.GetBytes(val);
			
			this.WriteByte(255);		//Sarà scritto come un 24bit..
			this.WriteByte(tempBuff[2]);	
			this.WriteByte(tempBuff[1]);	
			this.WriteByte(tempBuff[0]);
		}
		
		public void WriteVariableInt(int val)
		{
			// The threshold keeps short values clear of the 255 lead byte of the long form.
			if(val<0xFF00)
				WriteUInt16((ushort)val);
			else
				WriteInt32(val);
		}
		
		public void WriteSingle(float val)
		{
			byte[] tempBuff = BitConverter.GetBytes(val);
			this.WriteByte(tempBuff[3]);	
			this.WriteByte(tempBuff[2]);	
			this.WriteByte(tempBuff[1]);	
			this.WriteByte(tempBuff[0]);
		}
		
		public void WriteString(string str)
		{
			// Each char is cast to a single byte. Characters above 255 keep only their low byte.
			for(int i=0;i<str.Length;i++)//Non utilizzo GetBytes perchè creerebbe dei triangolini sotto ai testi
				this.WriteByte((byte)str[i]);
				
			//Scrivo zero finale e se non e dispari metto padding
			this.WriteByte(0);
			// Pads so the string plus terminator is an even number of bytes.
			if((str.Length+1)%2 != 0)
				this.WriteByte(0); 
		}
	}
}
