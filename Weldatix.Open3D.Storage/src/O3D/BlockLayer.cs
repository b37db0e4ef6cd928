/*
 * Serializes one mesh layer of the O3D block format: a name, a transform matrix and a series of
 * nested sub-blocks that fill an ObjectLayer. Reading pulls sub-blocks one after another until the
 * end tag that closes a layer, and routes each kind to its field on the layer. Writing emits the
 * name, all sixteen matrix values and then the sub-blocks in a fixed order. When the faces block
 * reports an error and errors are tolerated, indices that point outside the vertex array are
 * flattened so later code does not index past it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockLayer : O3dBlock
	{
		protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(BlockLayer));

		private ObjectLayer layer;

		public ObjectLayer ObjectLayer
		{
			get { return layer; }
		}

		/// <summary>
		/// Used when reading: starts with an empty layer for OnRead to fill, and keeps the stream's
		/// version so the matrix layout can be chosen.
		/// </summary>
		public BlockLayer(byte version)
			: base(BlockType.Layer, version)
		{
			layer = new ObjectLayer();
		}

		/// <summary>
		/// Used when writing: version 2 matches OnWrite, which always stores the full 4x4 matrix.
		/// </summary>
		public BlockLayer(ObjectLayer layer)
			: base(BlockType.Layer, 2)
		{
			this.layer = layer;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			layer.Name = reader.ReadString();

			Matrix4 m = new Matrix4();

			// Version 2 stores all sixteen matrix values (64 bytes); other versions store twelve
			// (48 bytes) and leave m03, m13, m23 and m33 at whatever a new Matrix4 holds.
			if (version == 2)
			{
				m.m00 = reader.ReadSingle();
				m.m01 = reader.ReadSingle();
				m.m02 = reader.ReadSingle();
				m.m03 = reader.ReadSingle();
				m.m10 = reader.ReadSingle();
				m.m11 = reader.ReadSingle();
				m.m12 = reader.ReadSingle();
				m.m13 = reader.ReadSingle();
				m.m20 = reader.ReadSingle();
				m.m21 = reader.ReadSingle();
				m.m22 = reader.ReadSingle();
				m.m23 = reader.ReadSingle();
				m.m30 = reader.ReadSingle();
				m.m31 = reader.ReadSingle();
				m.m32 = reader.ReadSingle();
				m.m33 = reader.ReadSingle();
			}
			else
			{
				m.m00 = reader.ReadSingle();
				m.m01 = reader.ReadSingle();
				m.m02 = reader.ReadSingle();
				m.m10 = reader.ReadSingle();
				m.m11 = reader.ReadSingle();
				m.m12 = reader.ReadSingle();
				m.m20 = reader.ReadSingle();
				m.m21 = reader.ReadSingle();
				m.m22 = reader.ReadSingle();
				m.m30 = reader.ReadSingle();
				m.m31 = reader.ReadSingle();
				m.m32 = reader.ReadSingle();
			}

			layer.Transform = m;

			bool readError = false;

			O3dBlock block = null;

			bool run = true;

			// Reads nested blocks until an end tag whose BlockType is Layer; end tags for other
			// block types, and block types not listed in the switch, are read and ignored.
			do
			{
				block = O3dBlock.Read(reader, true, stopOnError);

				if (block != null)
				{
					switch (block.type)
					{
						case BlockType.Material:
							layer.Material = ((BlockMaterial)block).Material;
							// The material takes the layer's name, overwriting any name it had.
							layer.Material.Name = layer.Name;
							break;

						case BlockType.Vertices:
							layer.Vertices = ((BlockVertex)block).Vertices;
							break;

						case BlockType.Normals:
							layer.Normals = ((BlockNormals)block).Normals;
							break;

						case BlockType.Faces:
							layer.Faces = ((BlockFaces)block).Faces;

							if(((BlockFaces)block).FindError == true)
							{
								if (stopOnError == true)
									throw new System.Exception("Reading faces error");

								readError = true;
							}

							break;

						case BlockType.Textures:
							layer.TxtPerVertex = ((BlockTextures)block).TxtPerVertex;
							layer.Textures = ((BlockTextures)block).Txt;
							break;

						case BlockType.TextureFaces:
							layer.TxtFaces = ((BlockTxtFaces)block).TxtFaces;
							break;

						case BlockType.TextureBuilder:
							layer.TextureBuilder = ((BlockTxtBuilder)block).TxtMapperStorage;
							break;

						case BlockType.EndBlock:
							BlockEnd blockEnd = (BlockEnd)block;

							if (blockEnd.BlockType == BlockType.Layer)
								run = false;

							break;

						case BlockType.ScatteringDarts:
							layer.ScatteringDarts = ((BlockScatteringDarts)block).ScatteringDrafts;
							break;
					}
				}
				else
				{
					// A null block means the nested block could not be read; with stopOnError off
					// the loop stops here and the layer keeps whatever was read so far.
					log.Error("Bad block type, skip layer ");

					if (stopOnError == true)
						throw new System.Exception("Bad block type");

					run = false;
				}
			} while (run == true);

			layer.readError = readError;

			// Bounds are built only when a vertices block was seen.
			if (layer.Vertices != null)
				layer.BuildBound();

			if (readError == true)
			{
				log.Error("Check for integrity layer: " + layer.Name);

				int verticesCount = layer.Vertices.Length;
				int[] faces = layer.Faces;

				//Remove curroted faces
				for (int i = 0, faceLen = faces.Length; i + 2 < faceLen; i += 3)
				{
					// Each vertex holds three floats, so index × 3 must stay below the float
					// count: with 4 vertices (12 floats) index 3 passes (9) but index 4 fails
					// (12). A bad triangle has all three indices set to 0, which makes it
					// degenerate without removing it, so the faces array keeps its length; a
					// trailing group of fewer than three indices is not checked.
					if (faces[i] < 0 || faces[i] * 3 >= verticesCount ||
							faces[i + 1] < 0 || faces[i + 1] * 3 >= verticesCount ||
							faces[i + 2] < 0 || faces[i + 2] * 3 >= verticesCount)
					{
						faces[i] = 0;
						faces[i + 1] = 0;
						faces[i + 2] = 0;
					}
				}
			}
		}

		protected override void OnWrite()
		{
			writer.Write(layer.Name);

			Matrix4 m = layer.Transform;

			writer.Write(m.m00);
			writer.Write(m.m01);
			writer.Write(m.m02);
			writer.Write(m.m03);
			writer.Write(m.m10);
			writer.Write(m.m11);
			writer.Write(m.m12);
			writer.Write(m.m13);
			writer.Write(m.m20);
			writer.Write(m.m21);
			writer.Write(m.m22);
			writer.Write(m.m23);
			writer.Write(m.m30);
			writer.Write(m.m31);
			writer.Write(m.m32);
			writer.Write(m.m33);

			// Material, vertices and faces are always written; the other blocks are written only
			// when present, and the texture builder only when it holds at least one operation.
			// OnRead accepts sub-blocks in any order.
			new BlockMaterial(layer.Material).Write(writer);
			new BlockVertex(layer.Vertices).Write(writer);

			if (layer.Normals != null)
				new BlockNormals(layer.Normals).Write(writer);

			if (layer.Textures != null)
			{
				BlockTextures blkTexture = new BlockTextures((byte) layer.TxtPerVertex, layer.Textures);
				blkTexture.Write(writer);
			}

			new BlockFaces(layer.Faces).Write(writer);

			if (layer.TxtFaces != null)
				new BlockTxtFaces(layer.TxtFaces).Write(writer);

			if (layer.TextureBuilder != null && layer.TextureBuilder.Count > 0)
				new BlockTxtBuilder(layer.TextureBuilder).Write(writer);

			if (layer.ScatteringDarts != null)
				new BlockScatteringDarts(layer.ScatteringDarts).Write(writer);
		}
	}
}
