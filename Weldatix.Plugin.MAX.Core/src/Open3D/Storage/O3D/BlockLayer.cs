/*
 * Reads and writes one mesh layer: a name and a transform matrix, then nested child blocks for
 * material, vertices, normals, textures, faces, texture faces, texture builder and scattering
 * darts. Reading dispatches each child into an ObjectLayer by its block type until the EndBlock
 * that closes a Layer, so the order of children in the stream does not matter. Face read errors
 * either abort the read or, when stopOnError is false, are recorded on the layer and repaired by
 * zeroing triangles whose indices fall outside the vertex array.
 */
using System;

using System.IO;
using Weldatix.Open3D.MathLib;
using log4net;
using System.Windows.Forms;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockLayer : O3dBlock
	{
		#region Protected Fields
		protected static ILog log = LogManager.GetLogger(typeof(BlockLayer));
		#endregion

		private ObjectLayer layer;
		public ObjectLayer ObjectLayer { get { return layer; } }


		public BlockLayer(byte version)
			: base(BlockType.Layer, version)
		{
			layer = new ObjectLayer();
		}


		public BlockLayer(ObjectLayer layer)
			: base(BlockType.Layer, 2)
		{
			this.layer = layer;
		}


		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			layer.Name = reader.ReadString();
			Matrix4 mat = new Matrix4();
			// Version 2 stores all 16 matrix floats; older versions store 12, leaving m03, m13,
			// m23 and m33 as a new Matrix4 leaves them.
			if (version == 2)
			{
				mat.m00 = reader.ReadSingle(); mat.m01 = reader.ReadSingle(); mat.m02 = reader.ReadSingle(); mat.m03 = reader.ReadSingle();
				mat.m10 = reader.ReadSingle(); mat.m11 = reader.ReadSingle(); mat.m12 = reader.ReadSingle(); mat.m13 = reader.ReadSingle();
				mat.m20 = reader.ReadSingle(); mat.m21 = reader.ReadSingle(); mat.m22 = reader.ReadSingle(); mat.m23 = reader.ReadSingle();
				mat.m30 = reader.ReadSingle(); mat.m31 = reader.ReadSingle(); mat.m32 = reader.ReadSingle(); mat.m33 = reader.ReadSingle();
			}
			else
			{
				mat.m00 = reader.ReadSingle(); mat.m01 = reader.ReadSingle(); mat.m02 = reader.ReadSingle();
				mat.m10 = reader.ReadSingle(); mat.m11 = reader.ReadSingle(); mat.m12 = reader.ReadSingle();
				mat.m20 = reader.ReadSingle(); mat.m21 = reader.ReadSingle(); mat.m22 = reader.ReadSingle();
				mat.m30 = reader.ReadSingle(); mat.m31 = reader.ReadSingle(); mat.m32 = reader.ReadSingle();
			}
			layer.Transform = mat;

			// if detect error
			bool findError = false;

			O3dBlock blk = null;
			bool stop = true;
			do
			{
				// Each pass reads one child block; the loop ends on an EndBlock closing a Layer or
				// on an unreadable block, and block types with no case below are read and ignored.
				blk = Read(reader, true, stopOnError);
				if (blk != null)
				{
					switch (blk.type)
					{
						case BlockType.Material:
							layer.Material = ((BlockMaterial)blk).Material;
							// The material takes the layer's name, since the material block itself
							// stores only colours.
							layer.Material.Name = layer.Name;
							break;

						case BlockType.Vertices:
							layer.Vertices = ((BlockVertex)blk).Vertices;
							break;

						case BlockType.Normals:
							layer.Normals = ((BlockNormals)blk).Normals;
							break;

						case BlockType.Faces:
							layer.Faces = ((BlockFaces)blk).Faces;
							if (((BlockFaces)blk).FindError)
							{
								if (stopOnError)
									throw new Exception("Reading faces error");
								findError = true;
							}
							break;

						case BlockType.Textures:
							layer.TxtPerVertex = ((BlockTextures)blk).TxtPerVertex;
							layer.Textures = ((BlockTextures)blk).Txt;
							break;

						case BlockType.TextureFaces:
							layer.TxtFaces = ((BlockTxtFaces)blk).TxtFaces;
							break;

						case BlockType.TextureBuilder:
							layer.TextureBuilder = ((BlockTxtBuilder)blk).TxtMapperStorage;
							break;

						case BlockType.EndBlock:
							if (((BlockEnd)blk).BlockType == BlockType.Layer)
								stop = false;
							break;

						case BlockType.ScatteringDarts:
							layer.ScatteringDarts = ((BlockScatteringDarts)blk).ScatteringDrafts;
							break;
					}
				}
				else
				{
					// With stopOnError false the layer keeps whatever children were read before
					// the bad block.
					log.Error("Bad block type, skip layer ");
					if (stopOnError)
						throw new Exception("Bad block type");
					stop = false;
				}
			} while (stop);

			layer.readError = findError;

			// build necessary
			if (layer.Vertices != null)
				layer.BuildBound();

			// check error of reading
			if (findError)
			{
				log.Error("Check for integrity layer: " + layer.Name);
				int nV = layer.Vertices.Length;
				int[] faces = layer.Faces;
				// Vertices holds three floats per vertex, so index i is valid while i*3 < nV: with
				// nV = 30 (10 vertices), index 9 gives 27 and stays, index 10 gives 30 and the
				// whole triangle is set to 0, 0, 0.
				for (int i = 0, len = faces.Length; i < len; i += 3)
				{
					if (faces[i] < 0 || faces[i] * 3 >= nV ||
						faces[i + 1] < 0 || faces[i + 1] * 3 >= nV ||
						faces[i + 2] < 0 || faces[i + 2] * 3 >= nV)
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
			// OnWrite writes all 16 matrix floats, the version 2 layout that the ObjectLayer
			// constructor declares; material, vertices and faces are written unconditionally, the
			// other children only when present, and the texture builder only when it has entries.
			writer.Write(layer.Name);
			writer.Write(layer.Transform.m00); writer.Write(layer.Transform.m01); writer.Write(layer.Transform.m02); writer.Write(layer.Transform.m03);
			writer.Write(layer.Transform.m10); writer.Write(layer.Transform.m11); writer.Write(layer.Transform.m12); writer.Write(layer.Transform.m13);
			writer.Write(layer.Transform.m20); writer.Write(layer.Transform.m21); writer.Write(layer.Transform.m22); writer.Write(layer.Transform.m23);
			writer.Write(layer.Transform.m30); writer.Write(layer.Transform.m31); writer.Write(layer.Transform.m32); writer.Write(layer.Transform.m33);
			new BlockMaterial(layer.Material).Write(writer);
			new BlockVertex(layer.Vertices).Write(writer);
			if (layer.Normals != null)
				new BlockNormals(layer.Normals).Write(writer);

			if (layer.Textures != null)
				new BlockTextures((byte)layer.TxtPerVertex, layer.Textures).Write(writer);
			new BlockFaces(layer.Faces).Write(writer);
			if (layer.TxtFaces != null)
				new BlockTxtFaces(layer.TxtFaces).Write(writer);

			if (layer.TextureBuilder != null)
				if (layer.TextureBuilder.Count > 0)
					new BlockTxtBuilder(layer.TextureBuilder).Write(writer);

			if (layer.ScatteringDarts != null)
				new BlockScatteringDarts(layer.ScatteringDarts).Write(writer);
		}
	} // class BlockLayer
} // namespace
