/*
 * Parses a 3DS file into ObjectLayer meshes. LoadLayers checks the root chunk and walks its
 * sub-chunks through Chunk, passing the editor chunk to ReadEDIT3DS. ReadEDIT3DS records materials
 * in matMap and turns each named mesh object into a layer by way of ReadMaterialNamedObject,
 * ReadTriangleObject, ReadVertexArray and ReadFaceArray. Faces find their material by name in
 * matMap, so a material chunk must come before the objects that use it. The layers, matMap and the
 * name flag are set again on each call to LoadLayers, and every returned layer has its bounds
 * built.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldatix.Open3D.MathLib;
using System.IO;

namespace Weldatix.Open3D.Storage.Autodesk
{
	public class AutodeskReader : ObjectReader
	{
		/// <summary>
		/// Six bytes of chunk header: a 2-byte ID followed by a 4-byte length.
		/// </summary>
		private const int CHUNK_OVERHEAD_SIZE=6;
		protected int currentChunkLength;
		protected int filesize;
		private ArrayList layers;
		/// <summary>
		/// Maps material name to MaterialStorage. ReadMaterial fills it and ReadFaceArray looks
		/// names up in it.
		/// </summary>
		private Hashtable matMap;
		protected int version;
		private ChunkNode rootNode;
		private bool normalizeNames = true;

		private AutodeskBinaryReader reader;

		public override int Version { get { return this.version; } }
		
		public override ObjectFormat[] InputFormats 
		{ 
			get 
			{
				return new ObjectFormat[]{
											 new ObjectFormat("3DS", ".3ds")
					};
			} 
		}

		public override LoadOptionsAssemblyMode DefaultAssemblyMode
		{ 
			get { return LoadOptionsAssemblyMode.Layers_Pure; } 
		}

		public AutodeskReader()
		{
		}

		/// <summary>
		/// Replaces every character outside A–Z, a–z and 0–9 with '_' and then strips trailing
		/// underscores, so "Box 01.." becomes "Box_01__" and then "Box_01". Leading underscores are
		/// kept, and a name made only of such characters becomes "".
		/// </summary>
		private string Normalize(string name)
		{
			string ret = "";
			foreach (char c in name)
			{
				if ((c >= 'a' && c <= 'z') ||
				    (c >= 'A' && c <= 'Z') ||
				    (c >= '0' && c <= '9'))
				{
					ret += c;
				}
				else
				{
					ret += "_";
				}
			}
			while (ret.EndsWith("_") && ret.Length > 0)
				ret = ret.Substring(0, ret.Length-1);
			return ret;
		}
				
		/// <summary>
		/// A root chunk that is not HEADER throws before anything else is read. Top-level
		/// sub-chunks other than VERSION and EDIT3DS are passed over by NextSubChunk, which skips
		/// their unread bytes.
		/// </summary>
		protected override ObjectLayer[] LoadLayers(System.IO.Stream _reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode textDecodeName, bool stopOnError)
		{
			reader = new AutodeskBinaryReader(_reader);
			layers = new ArrayList();
			matMap = new Hashtable();
			normalizeNames = normalizeLayerNames;

			Chunk c = new Chunk(reader);
			if (c.ID == File3DSChunkID.HEADER)
			{
				rootNode = new ChunkNode(c.ID);
				filesize = c.size;
				filesize += CHUNK_OVERHEAD_SIZE;
			}
			else
				throw new Exception("Invalid 3ds file, no header found.");
			Chunk nc = c.NextSubChunk();
			while (nc != null)
			{
				switch (nc.ID)
				{
					case File3DSChunkID.VERSION:
						nc.ReadInt32();
						break;
					case File3DSChunkID.EDIT3DS:
						this.ReadEDIT3DS(nc);
						break;
				}
				nc = c.NextSubChunk();
			}
			// The bound is built while the layer still carries the transform read from
			// MESH_XFMATRIX. The transform is then reset, so every returned layer has an identity
			// transform and its vertices are left as stored in the file.
			foreach (ObjectLayer ol in layers)
			{
				ol.BuildBound();
				if (ol.Transform != Matrix4.Identity)
				{
					ol.Transform = Matrix4.Identity;
				}
			}
			return (ObjectLayer[])layers.ToArray(typeof(ObjectLayer));
		}

		#region utility functions
		/// <summary>
		/// Total encoded size of a node tree: 6 header bytes plus the buffer length, plus the sizes
		/// of all children. A leaf with a 3-byte buffer gives 9, and a node with no buffer and two
		/// such leaves gives 6 + 9 + 9 = 24.
		/// </summary>
		private int SubLen(ChunkNode node)
		{
			if (node.Childs.Count == 0)
			{
				if (node.buffer == null) return 6;
				return node.buffer.Length + 6;
			}
			else
			{
				int v;
				if (node.buffer==null) v=6;
				else v=node.buffer.Length + 6;
				foreach (ChunkNode cn in node.Childs)
				{
					v += SubLen(cn);
				}
				return v;
			}
		}

		/// <summary>
		/// Writes count values through dest, which must point to room for count shorts (or floats
		/// in ReadFloats). Each read advances the chunk's bytesRead.
		/// </summary>
		protected unsafe void ReadShorts(Chunk c, int count, IntPtr dest)
		{
			short* p = (short*)dest.ToPointer();
			for (int n=0; n<count; n++)
			{
				p[n] = c.ReadInt16();
			}
		}

		#endregion

		/// <summary>
		/// Float variants read 12 bytes. The 24-bit variants read 3 bytes scaled into 0..1, so 255
		/// becomes 1.0 and 128 becomes about 0.502. Any other chunk ID leaves the default color of
		/// 0, 0, 0.
		/// </summary>
		private RGBColor ReadColor(Chunk chunk)
		{
			RGBColor color = new RGBColor();
			switch (chunk.ID)
			{
				case File3DSChunkID.COLOR_F:
					color.red   = chunk.ReadSingle();
					color.green = chunk.ReadSingle();
					color.blue  = chunk.ReadSingle();
					break;
				case File3DSChunkID.COLOR_24:
					color.red   = ((float)chunk.ReadByte())/255.0f;
					color.green = ((float)chunk.ReadByte())/255.0f;
					color.blue  = ((float)chunk.ReadByte())/255.0f;
					break;
				case File3DSChunkID.LIN_COLOR_F:
					color.red   = chunk.ReadSingle();
					color.green = chunk.ReadSingle();
					color.blue  = chunk.ReadSingle();
					break;
				case File3DSChunkID.LIN_COLOR_24:
					color.red   = ((float)chunk.ReadByte())/255.0f;
					color.green = ((float)chunk.ReadByte())/255.0f;
					color.blue  = ((float)chunk.ReadByte())/255.0f;
					break;
			}
			return color;
		}

		/// <summary>
		/// Reads 12 floats into m[x,y] for x from 0 to 3 and y from 0 to 2, leaving m[x,3] at its
		/// identity values. The matrix is then transposed and inverted.
		/// </summary>
		private Matrix4 ReadTranslationChunk(Chunk chunk)
		{
			Matrix4 m = Matrix4.Identity;
			for (int x=0; x<4; x++)
			{
				for (int y=0; y<3; y++)
				{
					m[x,y] = chunk.ReadSingle();
				}
			}
			m = m.Transpose();
			m = m.Inverse();
			return m;
		}

		/// <summary>
		/// The count is a ushort, so at most 65535 vertices are read. They are stored flat as x, y,
		/// z, so vertex i starts at index 3*i.
		/// </summary>
		private float[] ReadVertexArray(Chunk arraychunk)
		{			
			uint p, np;
			int nvert = arraychunk.ReadUInt16();
			float[] buf = new float[nvert * 3];
			for (p=0,np=0; p<nvert; p++)
			{
				buf[np]   = arraychunk.ReadSingle();
				buf[np+1] = arraychunk.ReadSingle();			
				buf[np+2] = arraychunk.ReadSingle();
				np+=3;
			}
			
			return buf;
		}

		/// <summary>
		/// Each face record is four ushorts: three vertex indices and a flag that is read past. The
		/// vertices array must already be filled, so MESH_VERTICES has to come before MESH_FACES in
		/// the mesh chunk.
		/// </summary>
		private int[] ReadFaceArray(Chunk arraychunk, float[] vertices, ref MaterialStorage mat)
		{
			ushort nface = arraychunk.ReadUInt16();
			int realFaces = 0;
			uint p;
			int cont;
			int[] buf = new int[nface*3];
			int nvert = vertices.Length / 3;
			int v0, v1, v2;
			for (p=0, cont=0; p<nface; p++)
			{
				v0 = arraychunk.ReadUInt16();
				v1 = arraychunk.ReadUInt16();
				v2 = arraychunk.ReadUInt16();
				/* visibility flag */arraychunk.ReadUInt16();

				// A face is kept only if all three indices lie inside the vertex array and the
				// triangle has nonzero area. Kept faces are packed to the front of buf.
				if (v0 < nvert && v1 < nvert && v2 < nvert &&
				    this.CheckTriangle(vertices, v0, v1, v2))
				{
					buf[cont+0] = v0;
					buf[cont+1] = v1;
					buf[cont+2] = v2;
					realFaces++;
					cont += 3;
				}
			}
			
			// Trims to the kept faces. For example, 10 faces with 2 dropped become an array of 24
			// ints.
			if (realFaces != nface)
			{
				int[] buf2 = new int[realFaces*3];
				for (int i=0; i< realFaces*3; i++)
				{
					buf2[i] = buf[i];
				}
				buf = buf2;
			}

			for (Chunk subchunk2 = arraychunk.NextSubChunk(); subchunk2 != null; subchunk2 = arraychunk.NextSubChunk())
			{
				switch (subchunk2.ID)
				{
					case File3DSChunkID.MESH_MATER:
						// An unknown name gives null from the Hashtable, which leaves the material
						// to be defaulted in ReadEDIT3DS. If several MESH_MATER chunks occur, the
						// last one wins. The face list that follows the name is skipped.
						mat = (MaterialStorage)matMap[subchunk2.ReadString('\0')];
						break;
				}
			}
			return buf;
		}

		/// <summary>
		/// Heron's formula: surf is the squared area. Legs 3 and 4 with hypotenuse 5 give s = 6 and
		/// 6*3*2*1 = 36, which is 6 squared. Collinear points such as x = 0, 1, 2 give s = 2 and a
		/// product of 0, so the face is rejected.
		/// </summary>
		private bool CheckTriangle(float[] vertices, int v0, int v1, int v2)
		{
			int p = v0 * 3;
			Vector3 a = new Vector3(vertices[p+0], vertices[p+1], vertices[p+2]);
			p = v1 * 3;
			Vector3 b = new Vector3(vertices[p+0], vertices[p+1], vertices[p+2]);
			p = v2 * 3;
			Vector3 c = new Vector3(vertices[p+0], vertices[p+1], vertices[p+2]);

			float AB = (b - a).Length;
			float BC = (c - b).Length;
			float CA = (a - c).Length;

			float sp = (AB + BC + CA)/2;
			float surf = sp*(sp - AB)*(sp - BC)*(sp - CA);

			return surf > float.Epsilon;
		}

		protected unsafe void ReadFloats(Chunk c, int count, IntPtr dest)
		{
			float *p = (float*)dest.ToPointer();
			for (int n=0; n<count; n++)
			{
				float v = c.ReadSingle();
				p[n] = v;
			}
		}

		/// <summary>
		/// Only the vertex, matrix and face sub-chunks are used, and later chunks of the same kind
		/// overwrite earlier ones.
		/// </summary>
		private ObjectLayer ReadTriangleObject(Chunk triobjectchunk)
		{
			Chunk  subchunk;
			ObjectLayer layer = new ObjectLayer();
			
			for (subchunk = triobjectchunk.NextSubChunk(); subchunk != null; subchunk = triobjectchunk.NextSubChunk())
			{
				switch (subchunk.ID)
				{
					case File3DSChunkID.MESH_VERTICES:
						layer.Vertices = this.ReadVertexArray(subchunk);
						break;
					case File3DSChunkID.MESH_XFMATRIX:
						layer.Transform = this.ReadTranslationChunk(subchunk);
						break;
					case File3DSChunkID.MESH_FACES:
						MaterialStorage mat=null;
						layer.Faces = this.ReadFaceArray(subchunk, layer.Vertices, ref mat);
						layer.Material = mat;
						break;
				}
			}
			return layer;
		}

		/// <summary>
		/// The object's name string comes before its sub-chunks in the chunk body, so it must be
		/// read first. Objects without an OBJ_MESH chunk return null and no name is applied.
		/// </summary>
		public ObjectLayer ReadMaterialNamedObject(Chunk objectchunk)
		{
			string objname = "";
			ObjectLayer layer = null;

			objname = objectchunk.ReadString('\0');
			if (normalizeNames)
				objname = Normalize(objname);

			for (Chunk subchunk=objectchunk.NextSubChunk(); subchunk != null; subchunk = objectchunk.NextSubChunk())
			{
				switch (subchunk.ID)
				{
					case File3DSChunkID.OBJ_MESH:
						layer = this.ReadTriangleObject(subchunk);
						break;
				}
			}
			if (layer != null)
				layer.Name = objname;
			return layer;
		}

		protected void ReadMaterial(Chunk materialChunk)
		{
			MaterialStorage mat = new MaterialStorage();
			for (Chunk subchunk = materialChunk.NextSubChunk(); subchunk != null; subchunk = materialChunk.NextSubChunk())
			{
				switch (subchunk.ID)
				{
					case File3DSChunkID.MAT_NAME:
						mat.Name = subchunk.ReadString('\0');
						// The material is registered as soon as its name is read, and later color
						// chunks update the same object. A duplicate name replaces the earlier
						// entry, and a material with no MAT_NAME is never registered.
						this.matMap[mat.Name] = mat;
						break;
					case File3DSChunkID.MAT_AMBIENT:
						Chunk atmp = subchunk.NextSubChunk();
						mat.AmbientColor = this.ReadColor(atmp);
						// Counts the nested color chunk as consumed, so the skip on the next
						// sub-chunk seeks only past what follows it, such as a second linear color
						// chunk.
						subchunk.FillSubChunk();
						break;
					case File3DSChunkID.MAT_DIFFUSE:
						Chunk difTmp = subchunk.NextSubChunk();
						mat.DiffuseColor = this.ReadColor(difTmp);
						subchunk.FillSubChunk();
						break;
					case File3DSChunkID.MAT_SPECULAR:
						Chunk difSpec = subchunk.NextSubChunk();
						RGBColor specularColor = this.ReadColor(difSpec);
						subchunk.FillSubChunk();
						break;
				}
			}
		}

		protected void ReadEDIT3DS(Chunk modelChunk)
		{
			for (Chunk subchunk = modelChunk.NextSubChunk(); subchunk != null; subchunk = modelChunk.NextSubChunk())
			{
				switch (subchunk.ID)
				{
					case File3DSChunkID.NAMED_OBJECT:
						ObjectLayer ol = ReadMaterialNamedObject(subchunk);
						if (ol != null)
						{
							// Objects that lack vertices or faces are dropped. Objects with no
							// resolved material get a 0.5 grey ambient and diffuse material named
							// after the layer.
							if (ol.Vertices != null && ol.Faces != null)
							{
								if (ol.Material == null)
								{
									ol.Material = new MaterialStorage();
									ol.Material.Name = ol.Name;
									ol.Material.AmbientColor.red = .5f;
									ol.Material.AmbientColor.green = .5f;
									ol.Material.AmbientColor.blue = .5f;
									ol.Material.DiffuseColor.red = .5f;
									ol.Material.DiffuseColor.green = .5f;
									ol.Material.DiffuseColor.blue = .5f;
								}
								this.layers.Add(ol);
							}
						}
						break;
					case File3DSChunkID.MATERIAL:
						this.ReadMaterial(subchunk);
						break;
				}
			}
		}
	}
}
