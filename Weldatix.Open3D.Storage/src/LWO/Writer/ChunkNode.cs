using System;
using System.Collections;
using System.IO;

using Weldatix.Open3D.Storage.LWO;

namespace Weldatix.Open3D.Storage.LWO.Writer
{
	/// <summary>
	/// Description of ChunkNode.
	/// </summary>
	public class ChunkNode
	{
		public LWOObjectChunkID ID;
		public ChunkNode Parent;
		public ArrayList Childs; //Utile per parsare alberi di chunk
		/// <summary>
		/// When true, the node's header is written with a 2-byte size; otherwise it uses a 4-byte
		/// size.
		/// </summary>
		public bool SubChunk; //Sub chunk utilizza ID 4 e non 8
		
		public LWMemoryStream memoryStream;//Buffer in memoria utilizzato per coloro che hanno contenuto
		public ByteArray bufferArray;//Buffer per coloro che non hanno contenuto
		
		/// <summary>
		/// Uses memoryStream when it is set; otherwise it uses bufferArray, which the constructor
		/// always creates.
		/// </summary>
		public int Count //Prima del salvataggio definisce la lunghezza da leggere
		{
			get
			{
				if(memoryStream != null)
					return (int)memoryStream.Length;
				else
					return bufferArray.Count;
			}
		}
		

		public ChunkNode(LWOObjectChunkID ID, bool SubChunk)
		{
			this.ID = ID;
			this.SubChunk = SubChunk;
			Childs = new ArrayList();
			bufferArray = new ByteArray(32);
		}
		
		//Utilizzo un buffer a grandezza fissa con controllo degli accessi 
		//perche può accadere di dover scrivere una notevole mole di dati
		//utilizzando MemoryStream lo scrittura sarebbe troppo lenta.
		public void WriteUInt16(ushort val)
		{
			bufferArray.WriteUInt16(val);
		}
		
		public void WriteInt16(short val)
		{
			bufferArray.WriteInt16(val);
		}
		
		public void WriteInt32(int val)
		{
			bufferArray.WriteInt32(val);
		}
		
		public void WriteUInt32(uint val)
		{
			bufferArray.WriteUInt32(val);
		}
		
		public void WriteUInt32Full(uint val)
		{
			bufferArray.WriteUInt32Full(val);
		}
		
		public void WriteVariableUInt(int val) //Scrive un intero usando 16o32bit a seconda del val
		{
			bufferArray.WriteVariableInt(val);
		}
		
		public void WriteSingle(float val)
		{
			bufferArray.WriteSingle(val);
		}
		
		public void WriteString(string str)
		{
			bufferArray.WriteString(str);
		}
	}
}
