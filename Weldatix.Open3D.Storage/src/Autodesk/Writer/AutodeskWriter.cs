/*
 * Writes an ObjectMesh as a 3DS file. The whole chunk tree is built in memory first: a version
 * chunk, then one material per layer, then one named mesh object per layer, all under EDIT3DS. The
 * tree is then written depth-first, each node as ID, total length, payload and children. Materials
 * are added before every object, so a reader that resolves MESH_MATER names finds them. Each layer
 * needs a non-null Material, Vertices and Faces.
 */
using System;
using System.IO;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Autodesk.Writer
{
	public class AutodeskWriter : ObjectWriter
	{
		private BinaryWriter writer;

		public override ObjectFormat[] OutputFormats
		{
			get
			{
				return new ObjectFormat[] {
										  new ObjectFormat("3DS", ".3ds")
					};
			}
		}

		public AutodeskWriter() {

		}

		protected override void Save(ObjectMesh obj, Stream stream, ObjectFormat format)
		{
			this.writer = new BinaryWriter(stream);

			ChunkNode ch;
			ChunkNode c;
			ChunkNode header = new ChunkNode(File3DSChunkID.HEADER);

			//header
			ch = new ChunkNode(File3DSChunkID.VERSION);
			ch.WriteUInt32(3);
			header.Childs.Add(ch);
			
			//entry
			ChunkNode entry = new ChunkNode(File3DSChunkID.EDIT3DS);
			
			ChunkNode mat;
			foreach (ObjectLayer layer in obj.Layers)
			{
				mat = new ChunkNode(File3DSChunkID.MATERIAL);
				
				ch = new ChunkNode(File3DSChunkID.MAT_NAME);
				ch.WriteString(layer.Material.Name);
				mat.Childs.Add(ch);

				ch = new ChunkNode(File3DSChunkID.MAT_AMBIENT);
				c = new ChunkNode(File3DSChunkID.COLOR_24);
				// Channels are scaled and truncated, so 0.5 becomes 127.
				c.WriteByte((byte)(layer.Material.AmbientColor.red * 255));
				c.WriteByte((byte)(layer.Material.AmbientColor.green * 255));
				c.WriteByte((byte)(layer.Material.AmbientColor.blue * 255));
				ch.Childs.Add(c);
				c = new ChunkNode(File3DSChunkID.LIN_COLOR_24);
				c.WriteByte((byte)(layer.Material.AmbientColor.red * 255));
				c.WriteByte((byte)(layer.Material.AmbientColor.green * 255));
				c.WriteByte((byte)(layer.Material.AmbientColor.blue * 255));
				ch.Childs.Add(c);
				mat.Childs.Add(ch);

				ch = new ChunkNode(File3DSChunkID.MAT_DIFFUSE);
				c = new ChunkNode(File3DSChunkID.COLOR_24);
				c.WriteByte((byte)(layer.Material.DiffuseColor.red * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.green * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.blue * 255));
				ch.Childs.Add(c);
				c = new ChunkNode(File3DSChunkID.LIN_COLOR_24);
				c.WriteByte((byte)(layer.Material.DiffuseColor.red * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.green * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.blue * 255));
				ch.Childs.Add(c);
				mat.Childs.Add(ch);
				
				// The specular color is written from the diffuse values.
				ch = new ChunkNode(File3DSChunkID.MAT_SPECULAR);
				c = new ChunkNode(File3DSChunkID.COLOR_24);
				c.WriteByte((byte)(layer.Material.DiffuseColor.red * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.green * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.blue * 255));
				ch.Childs.Add(c);
				c = new ChunkNode(File3DSChunkID.LIN_COLOR_24);
				c.WriteByte((byte)(layer.Material.DiffuseColor.red * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.green * 255));
				c.WriteByte((byte)(layer.Material.DiffuseColor.blue * 255));
				ch.Childs.Add(c);
				mat.Childs.Add(ch);


				entry.Childs.Add(mat);
			}
	
			ChunkNode obj0, obj1;
			foreach (ObjectLayer layer in obj.Layers)
			{
				obj0 = new ChunkNode(File3DSChunkID.NAMED_OBJECT);
				obj0.WriteString(layer.Name);

				obj1 = new ChunkNode(File3DSChunkID.OBJ_MESH);
				
				//vertices
				ch = new ChunkNode(File3DSChunkID.MESH_VERTICES);
				float[] vertices = layer.Vertices;
				// Counts and indices are cast to ushort, keeping only their low 16 bits.
				ch.WriteUInt16((ushort)(vertices.Length/3));
				for (int n=0; n<vertices.Length; n++)
				{
					ch.WriteSingle(vertices[n]);
				}
				obj1.Childs.Add(ch);

				//faces
				ch = new ChunkNode(File3DSChunkID.MESH_FACES);
				int[] triangles = layer.Faces;
				ch.WriteUInt16((ushort)(triangles.Length/3));
				for (int n=0; n< triangles.Length; n+=3)
				{
					ch.WriteUInt16((ushort)triangles[n]);
					ch.WriteUInt16((ushort)triangles[n+1]);
					ch.WriteUInt16((ushort)triangles[n+2]);
					ch.WriteUInt16(7);//visibility flag
				}
				// Lists every face index from 0 to n-1, so each layer's whole mesh uses its single
				// material.
				ChunkNode meshMat= new ChunkNode(File3DSChunkID.MESH_MATER);
				meshMat.WriteString(layer.Material.Name);
				meshMat.WriteUInt16((ushort)(triangles.Length/3));
				for (int n=0; n<(triangles.Length/3); n++)
				{
					meshMat.WriteUInt16((ushort)n);
				}
				ch.Childs.Add(meshMat);
				obj1.Childs.Add(ch);
				//textures
				ch = new ChunkNode(File3DSChunkID.MESH_TEX_VERT);
				ch.WriteUInt16((ushort)(vertices.Length/3));
				for (int n=0; n<vertices.Length/3; n++)
				{
					ch.WriteSingle(1);
					ch.WriteSingle(1);
				}
				obj1.Childs.Add(ch);
				obj0.Childs.Add(obj1);
				entry.Childs.Add(obj0);
			}

			header.Childs.Add(entry);
			this.Write(header, false);
		}

		/// <summary>
		/// For example, a COLOR_24 node with 3 payload bytes is 9 bytes long, and a MAT_AMBIENT
		/// holding two such nodes is 6 + 9 + 9 = 24.
		/// </summary>
		private int SubLen(ChunkNode node)
		{
			if (node.Childs.Count == 0)
			{
				if (node.Count > 0) return node.Count + 6;
				return 6;
			}
			else
			{
				int v;
				if (node.Count > 0)   v = node.Count + 6;
				else				v = 6;
				foreach (ChunkNode cn in node.Childs)
				{
					v += this.SubLen(cn);
				}
				return v;
			}
		}

		/// <summary>
		/// The length written includes the 6 header bytes and all descendants, which is why SubLen
		/// is computed before anything of the node is written.
		/// </summary>
		private void Write(ChunkNode node, bool subNode)
		{
			int len = this.SubLen(node);

			this.Write((UInt16)node.ID);
			this.Write((UInt32)len);

				if (node.Count > 0)
				{
					this.writer.Write(node.bufferArray.buffer, 0, node.Count);
				}
				foreach (ChunkNode sub in node.Childs)
				{
					this.Write(sub, true);
				}
		}
		
		private void Write(UInt32 i)
		{
			this.writer.Write(i);
		}
		
		private void Write(UInt16 i)
		{
			this.writer.Write(i);
		}
	}
}
