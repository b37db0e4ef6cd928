/*
 * Reads a Lightwave object stream into one ObjectLayer per surface. LoadLayers walks the top-level
 * chunks once, collecting tag strings and surface colours, and for each LAYR the points,
 * fan-triangulated polygons, polygon tags and UV maps. Each Read helper decodes one chunk and
 * fills the current layer's arrays through ref parameters. Chunk order matters: PNTS, POLS, PTAG,
 * VMAP and VMAD write into the last LAYR read, and VMAP and VMAD use the points and polygons read
 * before them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldatix.Open3D.MathLib;
using System.IO;
using System.Runtime;
using log4net;

namespace Weldatix.Open3D.Storage.LWO
{
	public class LWOReader : ObjectReader
	{
		public override int Version{get{return 1;}}
		
		public override ObjectFormat[] InputFormats
		{ 
		    get
			{
			    return new ObjectFormat[]{
					new ObjectFormat("Lightwave",".lwo")
				};
			}
	    }
		
		public override LoadOptionsAssemblyMode DefaultAssemblyMode
		{
		    get 
			{
			    return LoadOptionsAssemblyMode.Layers_Pure;
		    }
		}
		
		/// <summary>
		/// Built layers, tag names indexed by their order in TAGS chunks, and surfaces keyed by
		/// name; they live as long as the reader and LoadLayers only adds to them.
		/// </summary>
		private ArrayList layerList = new ArrayList();
		private ArrayList tagList = new ArrayList();
		private Hashtable materialStorageMap = new Hashtable();
		
		private ILog log = LogManager.GetLogger("lwoReader");
		
		private int filesize;
		/// <summary>
		/// Set when any FACE polygon has more than three corners; never cleared.
		/// </summary>
		private bool needTriangolation;
		/// <summary>
		/// True when the last POLS read held FACE polygons.
		/// </summary>
		private bool facePols;
		private bool debug;
		public bool NeedTriangolation{get{return needTriangolation;}}
		
		public LWOReader()
		{
		}

		//Carica file LWO
		protected override ObjectLayer[] LoadLayers (Stream _reader, ObjectFormat objectFormat, bool normalizeLayerNames,
			TextDecodingMode textDecodeName, bool stopOnError)
		{
			// Returns one ObjectLayer per surface that ends up with polygons; a stream whose first
			// chunk is not FORM throws before any other chunk is read.
			LWOBinaryReader reader = new LWOBinaryReader(_reader);
			Chunk header = new Chunk(reader,true);
			
			ChunkNode rootChunk;
			if(header.ID == LWOObjectChunkID.ID_FORM)
			{
				rootChunk = new ChunkNode(header.ID,false);
				
				//Rimetto il buffer a posto per successivi salvataggi
				reader.Seek(-4);
				LWOObjectChunkID type = (LWOObjectChunkID)(int)reader.ReadUInt32();
				rootChunk.buffer = BitConverter.GetBytes((uint)type);
				revbytes(rootChunk.buffer,4,1);
				
				filesize = header.size;
			}
			else throw new Exception("Invalid LWO file, no header found.");
			
			Chunk s = header.NextSubChunk();
			
			ArrayList layerInfoList = new ArrayList();
			// Null until the first LAYR is read.
			LayerInfo layerInfo = null;
			while(s != null)
			{
				if(debug) log.Debug(ChunkIDToString(s.ID) + " " + s.size);
				switch(s.ID)
				{
					case LWOObjectChunkID.ID_TAGS:
						// Each string's position in tagList is the tag index that PTAG entries
						// refer to.
						while(s.BytesToread > 0)
						{
							string str = s.ReadString('\0');
							tagList.Add(str);
						}
						break;
					case LWOObjectChunkID.ID_SURF:
						ReadMaterial(s);
						break;
					case LWOObjectChunkID.ID_LAYR: //Ogni layer eredita la lista dei materiali
						layerInfo = new LayerInfo();
						layerInfoList.Add(layerInfo);
						break;
					case LWOObjectChunkID.ID_PNTS:
						layerInfo.vertices = ReadPoints(s);
						break;
					case LWOObjectChunkID.ID_POLS:
						ReadTriPols(s,ref layerInfo.polyCount,ref layerInfo.polyMap,ref layerInfo.polyList);
						// When a VMAP already gave one UV pair per point, the pairs are spread
						// over the triangle corners: corner i takes the pair of vertex
						// polyList[i], so corners 0,2,1 copy vertexUV[4..5] into textures[2..3].
						if(layerInfo.vertexUV != null && layerInfo.vertexUV.Length/2 == layerInfo.vertices.Length/3)
						{
							layerInfo.textures = new float[layerInfo.polyList.Length*2];
							for(int i=0;i<layerInfo.polyList.Length;i++)
							{
								int vi = layerInfo.polyList[i];
								if(vi < 0 || vi*2+1 >= layerInfo.vertexUV.Length)
									continue;
								layerInfo.textures[i*2] = layerInfo.vertexUV[vi*2];
								layerInfo.textures[i*2+1] = layerInfo.vertexUV[vi*2+1];
							}
						}

						break;
					case LWOObjectChunkID.ID_PTAG:
						int[] polyToMat = ReadFaceMaterial(s);
						// A PTAG tags the polygons of the POLS before it, so the tags of non-FACE
						// polygons are not kept.
						if(polyToMat != null && facePols)
							layerInfo.polyToMaterial = polyToMat;
						break;
					case LWOObjectChunkID.ID_VMAP:
						ReadVertexMapping(s,ref layerInfo.vertexUV,layerInfo.vertices.Length/3);
						break;
					case LWOObjectChunkID.ID_VMAD:
						ReadDiscontinousVertexMapping(s,ref layerInfo.textures,layerInfo.polyList,layerInfo.polyCount,layerInfo.polyMap);
						break;
				}
				s = header.NextSubChunk();
			}
			reader.Close();

			log.Debug("Load end. Building");
			// Each surface gets its own object, which receives the geometry of every layer, but
			// only polygons whose tag name equals the surface name are added to it.
			foreach(string matName in materialStorageMap.Keys)
			{
				MaterialStorage mat = (MaterialStorage)materialStorageMap[matName];

				LWOObject lwo = new LWOObject(matName);
				lwo.layer.Material = mat;
				for(int l = 0;l<layerInfoList.Count;l++)
				{
					LayerInfo layer = (LayerInfo)layerInfoList[l];
					lwo.Set(layer.vertices,null,layer.textures,layer.vertexUV);
					if(layer.polyCount != null)
					{
						lwo.Set(layer.polyCount,layer.polyMap,layer.polyList);

						int[] p2m = layer.polyToMaterial;
						// p2m[i] is a tag index; polygon i joins this surface when tagList holds
						// the surface's name at that index.
						for(int i=0;p2m != null && i<p2m.Length;i++)
						{
							try
							{ 
								if(matName == (string)tagList[p2m[i]]) //L'indice può essere sbagliato??
									lwo.AddPoly(i);
							}
							catch(Exception)
							{
								// A failure here, such as a tag index outside tagList, skips the
								// polygon and records the layer index in yyy.
								if(yyy != l) yyy = l;
							}
						}
					} 
				}
				if(lwo.IsEmpty == false)
				{
					lwo.Build();
					layerList.Add(lwo.layer);
				}
			}
			log.Debug("Build end");
			
			return (ObjectLayer[])layerList.ToArray(typeof(ObjectLayer));
		}
		/// <summary>
		/// Static, so shared by all readers: the index of the layer in which a tag lookup last
		/// threw.
		/// </summary>
		private static int yyy = -1;
		#region Reader box
		
		/// <summary>
		/// Reads the surface name and parent name, then the sub-chunks, using only COLR, whose
		/// three floats go into both ambient and diffuse colour. A later surface with the same name
		/// replaces the earlier one.
		/// </summary>
		void ReadMaterial(Chunk surfaceChunk)
		{
			MaterialStorage mat = new MaterialStorage();
			string str = surfaceChunk.ReadString('\0');
			string parentstr = surfaceChunk.ReadString('\0');
			int read = surfaceChunk.bytesRead;
                mat.Name = str;
			for(Chunk sub = surfaceChunk.NextSubChunk(true);sub != null; sub = surfaceChunk.NextSubChunk(true))
			{
				if(debug) log.Debug("\t"+ChunkIDToString(sub.ID) + " " + sub.size);
				switch(sub.ID)
				{
					case LWOObjectChunkID.ID_BLOK:
						break;
					case LWOObjectChunkID.ID_COLR:
						mat.AmbientColor.red = mat.DiffuseColor.red = sub.ReadSingleInv();
						mat.AmbientColor.green = mat.DiffuseColor.green = sub.ReadSingleInv();
						mat.AmbientColor.blue = mat.DiffuseColor.blue = sub.ReadSingleInv();
						break;
				}
			}
			materialStorageMap[str] = mat;
		}
		
		//Nuovo surface block
		void ReadBlock(Chunk blockChunk)
		{
			// Only logs a surface block: the first sub-chunk is taken as the block header and its
			// ordinal string skipped, then the block's TMAP, PROJ and VMAP sub-chunks are logged,
			// with PROJ modes 0 to 5 logged by name.
			Chunk channel = blockChunk.NextSubChunk(true);
			if(debug) log.Debug("\t\t"+ChunkIDToString(channel.ID) + " " + channel.size);
			channel.ReadString('\0');
			
			for(Chunk sub = channel.NextSubChunk(true); sub != null; sub = channel.NextSubChunk(true))
			{
				if(debug) log.Debug("\t\t\t"+ChunkIDToString(sub.ID) + " " + sub.size);
			}
			
			for(Chunk sub = blockChunk.NextSubChunk(true); sub != null; sub = blockChunk.NextSubChunk(true))
			{
				if(debug) log.Debug("\t\t"+ChunkIDToString(sub.ID) + " " + sub.size);
				switch(sub.ID)
				{
					case LWOObjectChunkID.ID_TMAP:
						this.ReadTextureMappint(sub);
						break;
					case LWOObjectChunkID.ID_PROJ:
						int mode = sub.ReadUInt16Inv();
						switch(mode)
						{
							case 0: log.Debug("\t\t\t  Projection Mode = Planar");break;
							case 1: log.Debug("\t\t\t  Projection Mode = Cylindrical");break;
							case 2: log.Debug("\t\t\t  Projection Mode = Spherical");break;
							case 3: log.Debug("\t\t\t  Projection Mode = Cubic");break;
							case 4: log.Debug("\t\t\t  Projection Mode = Front Projection");break;
							case 5: log.Debug("\t\t\t  Projection Mode = UV");break;
						}
						break;
					case LWOObjectChunkID.ID_VMAP:
						log.Debug("\t\t\t  " + sub.ReadString('\0'));
						break;
				}
			}
		}
		
		//Surface Block Tmap
		void ReadTextureMappint(Chunk tmapChunk)
		{
			// Logs the ID and size of each TMAP sub-chunk without reading their contents.
			for(Chunk sub = tmapChunk.NextSubChunk(true); sub != null; sub = tmapChunk.NextSubChunk(true))
			{
				log.Debug("\t\t\t"+ChunkIDToString(sub.ID) + " " + sub.size);
			}
		}
		string Print(ChunkNode node,int lev)
		{
			string buf = "";
			for(int i=0;i<lev;i++)
				buf += "--";
			buf += node.ID + "\n";
			
			foreach(ChunkNode child in node.Childs)
				buf += Print(child,lev+1);
			
			return buf;
		}

		/// <summary>
		/// Unpacks a four-character chunk ID, most significant byte first: an ID with bytes 0x41,
		/// 0x42, 0x43, 0x44 gives "ABCD".
		/// </summary>
		public string ChunkIDToString(LWOObjectChunkID id)
		{
			char s1 = (char)(byte)((uint)id >> 24);
			char s2 = (char)(byte)((uint)id >> 16);
			char s3 = (char)(byte)((uint)id >> 8);
			char s4 = (char)(byte)(uint)id;

			return ""+s1+s2+s3+s4;
		}
		#endregion
		
		#region Read vertices
		/// <summary>
		/// numPoints counts floats, not points: 36 bytes give 9 floats and 3 points. The second and
		/// third floats of each point swap places, so a file point (1,2,3) is stored as (1,3,2).
		/// </summary>
		protected float[] ReadPoints(Chunk pointChunk)
		{
			int numBytesToRead = pointChunk.BytesToread;
			int numPoints = numBytesToRead/4;
			float[] vertices = new float[numPoints];

			if(debug) log.Debug("  "+(numPoints/3)+" Vertices");
			int point = 0;
			int bptr  = 0;
			while( point < numPoints/3 )
			{
				//Prendo il vertice da lightwave.Ri orientalo in openGL
				float x = pointChunk.ReadSingleInv();
				float z = pointChunk.ReadSingleInv();
				float y = pointChunk.ReadSingleInv();
				
				vertices[bptr+0] = x;
				vertices[bptr+1] = y;
				vertices[bptr+2] = z;
				
				point++;
				bptr=point*3;
			}
			return vertices;
		}
		#endregion
		#region Read pols
		/// <summary>
		/// Each polygon is fan-triangulated. polyCount keeps its original corner count, and polyMap
		/// keeps the offset of its first triangle in polyList. Only FACE polygons are read; any
		/// other type keeps the arrays already read, or gives empty arrays if there are none.
		/// </summary>
		protected void ReadTriPols(Chunk polsChunk, ref byte[] _polyCount, ref int[] _polyMap, ref int[] _polyList)
		{
		    // polyMap holds offsets into polyList, three ints per triangle, so polygon n's first
		    // corner is polyList[polyMap[n]].
		    SmartArray<byte> polyCount = new SmartArray<byte>();
		    SmartArray<int>  polyMap = new SmartArray<int>();
		    SmartArray<int>  polyList = new SmartArray<int>();
		    
			LWOObjectChunkID polyType = (LWOObjectChunkID)(int)polsChunk.ReadUInt32Inv();
			facePols = polyType == LWOObjectChunkID.ID_FACE;
			
			byte[] bp = new byte[4];
			int[] polList = new int[0x0400];//Il numero di vertici per faccia è di 10 bit, quindi al massimo 1023
			if (polyType == LWOObjectChunkID.ID_FACE)
			{
				while(polsChunk.bytesRead < polsChunk.size)
				{
					//Leggo
					ushort face = (ushort)(polsChunk.ReadUInt16Inv() & 0x03FF); //devo leggere soli 10 bits
					if(face >3)
						needTriangolation = true;
					
					//Salvo
					polyCount.Add((byte)face);
					polyMap.Add(polyList.Count);
					
					for (int j = 0; j < face; j++)
					{
						polsChunk.ReadArray(bp,0,1);
						// Vertex indices are variable length: a first byte other than 0xFF starts
						// a two-byte big-endian index (01 02 gives 258); 0xFF starts a four-byte
						// one whose last three bytes form the index (FF 01 00 02 gives 65538).
						if ( bp[0] != 255 )
						{
							polsChunk.ReadArray(bp,1,1);
							revbytes( bp, 2, 1);
                            polList[j] =  (int)BitConverter.ToUInt16(bp,0);
						}else
						{
							polsChunk.ReadArray(bp,1,3);
							revbytes( bp, 4,1 );
							bp[3] = 0x0;
                            polList[j] = BitConverter.ToInt32(bp,0);
						}
					}
					
					// Fans from the first corner with the other two swapped, so a quad 0,1,2,3
					// gives triangles (0,2,1) and (0,3,2); polygons under three corners add none.
					for(int j=1;j<face-1;j++)
					{
						polyList.Add(polList[0]);
						polyList.Add(polList[j+1]);
						polyList.Add(polList[j]);
					}
				}
			}
			
			
			if (polyType != LWOObjectChunkID.ID_FACE && _polyCount != null)
				return;
			_polyCount = polyCount.ToArray();
			_polyMap = polyMap.ToArray();
			_polyList = polyList.ToArray();
			
			if(debug) log.Debug("  Tri count = "+polyList.Count/3);
		}

		/// <summary>
		/// Returns null for any tag type but SURF. Each entry holds a polygon index, read only to
		/// move past it, and a tag index; tags are returned in entry order, so position i is taken
		/// as polygon i's tag.
		/// </summary>
		protected int[] ReadFaceMaterial(Chunk tagsChunk)
		{
			SmartArray<int> polToMat = null;
			byte[] bp = new byte[4];
			int pol;

			int nr = 0;

			LWOObjectChunkID id = (LWOObjectChunkID)(int)tagsChunk.ReadUInt32Inv();

			if(id == LWOObjectChunkID.ID_SURF)
			{
				polToMat = new SmartArray<int>();
				while(tagsChunk.bytesRead < tagsChunk.size)
				{
					tagsChunk.ReadArray(bp,0,1);
			
					if ( bp[0] != 255 ) //Troppo grande
					{
						tagsChunk.ReadArray(bp,1,1);
						revbytes( bp, 2, 1);//rev2bytes
						pol = (int)BitConverter.ToUInt16(bp,0);
					}else
					{
						tagsChunk.ReadArray(bp,1,3);
						revbytes( bp, 4,1 );
						bp[3] = 0x0;
						pol = BitConverter.ToInt32(bp,0);
					}
					
					int polSurface = tagsChunk.ReadUInt16Inv();
	
					polToMat.Add(polSurface);
					tagsChunk.FillSubChunk();
					nr++;
				}
			}
			if(polToMat == null) return null;
			return polToMat.ToArray();
		}
		#endregion
		#region Read mapping
		/// <summary>
		/// Only TXUV maps are read. The array is allocated on first use and shared by later VMAPs,
		/// which overwrite the same slots; indices outside it are skipped and v is negated, so
		/// (0.25, 0.75) is stored as (0.25, -0.75).
		/// </summary>
		void ReadVertexMapping(Chunk uvChunk,ref float[] vertexUV,int vertexCount)
		{
			LWOObjectChunkID type = (LWOObjectChunkID)(int)uvChunk.ReadUInt32Inv();
			if(type == LWOObjectChunkID.ID_TXUV)
			{
				if(vertexUV == null)vertexUV = new float[vertexCount*2];
				
				int dim = uvChunk.ReadUInt16Inv();
				if( dim != 2)
								{
									log.Error("UV dimension different than 2");
									return;
								}
								
				string name = uvChunk.ReadString('\0');
				while(uvChunk.bytesRead < uvChunk.size)
				{
					int vn = ReadIndex(uvChunk);
					float u = uvChunk.ReadSingleInv();
					float v = uvChunk.ReadSingleInv();
					if(vn < 0 || vn*2+1 >= vertexUV.Length)
						continue;
					vertexUV[vn*2] = u;
					vertexUV[vn*2+1] = -v;
				}
			}
		}
		
		/// <summary>
		/// Each TXUV entry names a vertex and a polygon; every corner of that polygon's triangles
		/// that uses the vertex gets (u, -v). For a quad 0,1,2,3 at offset 6, corners 6 to 11 hold
		/// 0,2,1,0,3,2, so vertex 0 sets corners 6 and 9.
		/// </summary>
		void ReadDiscontinousVertexMapping(Chunk uvChunk,ref float[] textures,int[] triList,byte[] polyCount,int[] polyMap)
		{
			LWOObjectChunkID type = (LWOObjectChunkID)(int)uvChunk.ReadUInt32Inv();
			if(type == LWOObjectChunkID.ID_TXUV)
			{
				int dim = uvChunk.ReadUInt16Inv();
				if( dim != 2)
				{
					log.Error("UV dimension different than 2");
					return;
				}
				
				if(textures == null) textures = new float[triList.Length*2];
				
				string name = uvChunk.ReadString('\0');
				while(uvChunk.bytesRead < uvChunk.size)
				{
					int vn = ReadIndex(uvChunk);
					int pn = ReadIndex(uvChunk);
					float u = uvChunk.ReadSingleInv();
					float v = uvChunk.ReadSingleInv();
					
					if(pn < 0 || pn >= polyMap.Length || pn >= polyCount.Length)
						continue;
					
					//Tenendo conto ell"orientamento delle facce è da sostituire tramite il poligono n
					int polBegin = polyMap[pn];
					// A polygon of n corners has n - 2 fan triangles, so its corners span 3(n - 2)
					// entries from polyMap[pn].
					int triCount = polyCount[pn]-2;
					int index = -1;
					for(int i=0;i<triCount*3 && polBegin+i < triList.Length;i++)
                       if(triList[polBegin+i] == vn)
                        {
                            index = polBegin+i;
                            if(index*2+1 >= textures.Length)
                                break;
                            textures[index*2] = u;
                            textures[index*2+1] = -v;
                        }
					
				}
			}
				
		}
		#endregion
		
		#region Utilities
		/// <summary>
		/// Reverses in place the bytes of elcount elements of elsize bytes from the start of bp;
		/// with elsize 4, bytes 1 2 3 4 become 4 3 2 1.
		/// </summary>
		void revbytes(byte[] bp, int elsize, int elcount)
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
				for (i = 0,j=1; elcount-- > 0 ; i+=2,j+=2) {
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
		/// Returns the bytes a node tree takes when written: 6 for a sub-chunk or 8 for a chunk,
		/// plus its buffer, plus every child's length. A chunk with a 10-byte buffer and one
		/// sub-chunk child holding 4 bytes gives 8+10+6+4 = 28.
		/// </summary>
		int SubLen(ChunkNode node)
		{
			if(node.Childs.Count == 0) //Non ha figli
			{
				if(node.buffer != null) //Non conosco il buffer quindi inserisco 8
					return node.buffer.Length + (node.SubChunk ? 6 : 8);
				else
					return node.SubChunk ? 6 : 8;
			}
			//Ha figli
			int count;
			if(node.buffer != null)
				count = node.buffer.Length + (node.SubChunk ? 6 : 8);
			else count = (node.SubChunk ? 6 : 8);
			//Lunghezza totale dei figli
			foreach(ChunkNode child in node.Childs)
				count += SubLen(child);
			return count;
		}
		
		/// <summary>
		/// Decodes one variable-length index as ReadTriPols does: two bytes unless the first is
		/// 0xFF, then four with the last three as the value.
		/// </summary>
		int ReadIndex(Chunk chunk)
		{
			byte[] bp = new byte[4];
			chunk.ReadArray(bp,0,1);
			
			if ( bp[0] != 255 ) //Troppo grande
			{
				chunk.ReadArray(bp,1,1);
				revbytes( bp, 2, 1);
				return (int)BitConverter.ToUInt16(bp,0);
			}
			chunk.ReadArray(bp,1,3);
			revbytes( bp, 4,1 );
			bp[3] = 0x0;
			return BitConverter.ToInt32(bp,0);
		}
		#endregion
	}
}
