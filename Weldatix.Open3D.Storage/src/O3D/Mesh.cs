/*
 * Replaces blocks inside an O3D file without loading its meshes. The file is streamed into a
 * temporary copy, and layers are copied byte for byte except the named ones. In a named layer,
 * every nested block of the replacement's type is swapped for the new block, which is appended
 * when none exists. The layer's length field is then patched, and the copy is copied onto the
 * original path. MeshUpdaterEntry pairs a layer name with its replacement for the batch overload;
 * both Update overloads share one lock, header check and file handling.
 */
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	/// <summary>
	/// A layer name and the block to write into that layer; entries are matched against layer names
	/// by exact string equality.
	/// </summary>
	public class MeshUpdaterEntry
	{
		public MeshUpdaterEntry(string layer, O3dBlock updatedBlock)
		{
			this.layer = layer;
			this.updatedBlock = updatedBlock;
		}

		public string layer;
		public O3dBlock updatedBlock;
	}

	public class MeshUpdater
	{
		protected static log4net.ILog log = log4net.LogManager.GetLogger("MeshUpdater");
		/// <summary>
		/// Both Update overloads lock on this shared static object, so rewrites within one process
		/// run one at a time.
		/// </summary>
		private static string lockObj = System.Convert.ToString("");

		/// <summary>
		/// The header is these two values as UInt32; Update rejects files whose values differ and
		/// writes the values unchanged to the copy.
		/// </summary>
		const uint magicNumber = 0x6666;
		const uint versionNumber = 0x0002;

		/// <summary>
		/// Reads one block tag: a 16-bit type, then, except for end tags, a version byte and a
		/// 32-bit length; an end tag instead carries the 16-bit type of the block it closes.
		/// Returns null at end of stream. Only for layers is the name consumed and blockLen set, to
		/// the body bytes left after the name: length 100 with the 3-byte name "ab" gives 97. For
		/// other blocks blockLen is 0 and the stream stays at the start of the body.
		/// </summary>
		public static O3dBlock Read(BinaryReader reader, ref int blockLen)
		{
			O3dBlock block = null;

			//End of file reached
			if (reader.BaseStream.Position == reader.BaseStream.Length)
				return null;

			int blockLength = 0;

			BlockType bType = (BlockType)reader.ReadInt16();
			byte version = 1;

			if (bType != BlockType.EndBlock)
			{
				version = (byte)reader.ReadByte();
				blockLength = reader.ReadInt32();
			}

			blockLen = 0;

			switch (bType)
			{
				case BlockType.Layer:
					block = new BlockLayer(version);

					long namePos = reader.BaseStream.Position;
					((BlockLayer)block).ObjectLayer.Name = reader.ReadString();
					blockLen = blockLength - (int)(reader.BaseStream.Position - namePos); //Relative to position

					break;

				case BlockType.Faces:
					block = new BlockFaces(version);
					break;

				case BlockType.Material:
					block = new BlockMaterial(version);
					break;

				case BlockType.EndBlock:
					block = new BlockEnd((BlockType)reader.ReadInt16());
					break;

				case BlockType.Vertices:
					block = new BlockVertex(version);
					break;

				case BlockType.Normals:
					block = new BlockNormals(version);
					break;

				case BlockType.Textures:
					block = new BlockTextures(version);
					break;

				case BlockType.TextureFaces:
					block = new BlockTxtFaces(version);
					break;

				case BlockType.TextureBuilder:
					block = new BlockTxtBuilder(version);
					break;

				case BlockType.ScatteringDarts:
					block = new BlockScatteringDarts(version);
					break;
			}

			block.len = blockLength;

			return block;
		}

		/// <summary>
		/// Writes the tag in the layout Read expects, using the block's len, which Update patches
		/// afterwards when a layer's size changes.
		/// </summary>
		public static void WriteTag(BinaryWriter writer, O3dBlock block)
		{
			writer.Write((short)block.type);
			writer.Write(block.version);
			writer.Write(block.len);
		}

		/// <summary>
		/// For each top-level layer, the last entry with a matching name wins; layers without a
		/// match are copied verbatim. Every top-level block is expected to be a layer.
		/// </summary>
		public static void Update(string filePath, MeshUpdaterEntry[] updateArray)
		{
			lock (lockObj)
			{

				bool operationSuccesful = false;

				FileStream input = null;
				FileStream output = null;

				// The temporary copy sits in the same directory with an underscore prefix; a
				// leftover from an earlier run is deleted first.
				string tmpOutputPath = Path.Combine(Path.GetDirectoryName(filePath), "_" + Path.GetFileName(filePath));

				try { 
					if (File.Exists(tmpOutputPath))
						Weldatix.IO.FileSync.Delete(tmpOutputPath);

					input = Weldatix.IO.FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
					output = Weldatix.IO.FileSync.Open(tmpOutputPath, FileMode.Create, FileAccess.Write, FileShare.None);

					BinaryReader reader = new BinaryReader(input);
					BinaryWriter writer = new BinaryWriter(output);

					uint magicNumber = reader.ReadUInt32();

					if (magicNumber != MeshUpdater.magicNumber)
						throw new System.Exception("File is not in 'Open3d' Format");

					uint versionNumber = reader.ReadUInt32();
					if (versionNumber != MeshUpdater.versionNumber)
						throw new System.Exception("File must be version " + MeshUpdater.versionNumber);

					writer.Write(MeshUpdater.magicNumber);
					writer.Write(MeshUpdater.versionNumber);

					int filePos = 0;
					O3dBlock block = null;
					bool run = true;
					do
					{
						block = Read(reader, ref filePos);

						if (block == null)
							break;

						BlockLayer blockLayer = (BlockLayer)block;
						O3dBlock updatedBlock = null;

						foreach (MeshUpdaterEntry entry in updateArray)
						{
							if (entry.layer == blockLayer.ObjectLayer.Name)
							{
								updatedBlock = entry.updatedBlock;
							}
						}

						if (updatedBlock == null)
						{
							WriteTag(writer, block);
							string name = ((BlockLayer)block).ObjectLayer.Name;
							writer.Write(name);

							// filePos holds the body bytes after the name; four more cover the
							// closing end tag (two 16-bit values), so the whole layer is copied
							// unchanged.
							byte[] buffer = reader.ReadBytes(filePos + 4);
							writer.Write(buffer);
						}
						else
						{
							// After this tag the writer is 4 bytes past the layer's length field,
							// and that position is kept so the field can be patched with the new
							// size. The name and the 64- or 48-byte matrix, chosen by version as
							// in BlockLayer.OnRead, are copied unchanged.
							WriteTag(writer, block);

							//Write TagBlockSize and compute the new size
							long endBlockPosition = writer.BaseStream.Position - 4;

							//name
							writer.Write(((BlockLayer)block).ObjectLayer.Name);

							// matrix
							byte[] buffer = reader.ReadBytes(block.version == 2 ? 64 : 48);
							writer.Write(buffer);

							bool blockUpdated = false;

							bool readLayer = true;
							int layerPos = 0;
							do
							{ 
								//read a subBlock
								block = Read(reader, ref layerPos);

								if (block == null)
									break;

								// The layer's own end tag is consumed here but not copied; a fresh
								// one is written after the size is patched.
								if (block.type == BlockType.EndBlock)
									break;

								// Other blocks are copied as their tag plus len + 4 bytes. A block
								// of the replacement's type is skipped by the same distance and
								// replaced, so if there are several such blocks, each is replaced
								// by the same new block.
								if (updatedBlock.type != block.type)
								{
									WriteTag(writer, block);
									buffer = reader.ReadBytes(block.len + 4);
									writer.Write(buffer);
								}
								else
								{
									reader.BaseStream.Seek(block.len + 4, SeekOrigin.Current);

									updatedBlock.Write(writer);

									blockUpdated = true;
								}
							}
							while (readLayer == true);

							if (blockUpdated == false)
							{
								updatedBlock.Write(writer);
							} 

							//Write new Layer Size
							long endPosition = writer.BaseStream.Position;
							writer.Seek((int)endBlockPosition, SeekOrigin.Begin);
							// The stored length counts bytes after the length field, up to but not
							// including the end tag, which matches the copy path adding four bytes
							// for that tag; positions are cast to int for Seek.
							writer.Write((int)(endPosition - endBlockPosition - 4));
							writer.Seek((int)endPosition, SeekOrigin.Begin);

							//writer EOF tag
							writer.Write((short)BlockType.EndBlock);
							writer.Write((short)BlockType.Layer);
						}
					}
					while (run == true);

					operationSuccesful = true;
				}
				finally
				{
					Weldatix.IO.FileSync.Close(filePath, input);
					Weldatix.IO.FileSync.Close(tmpOutputPath, output);

					input = null;
					output = null;
				}

				// On failure the finally block only closes the streams and the exception
				// propagates, leaving the read-only original as it was. On success the copy is
				// copied onto the original path, and a failure to delete the copy is only logged.
				if (operationSuccesful == true)
				{
					Weldatix.IO.FileSync.Copy(tmpOutputPath, filePath, true);

					try
					{
						if (File.Exists(tmpOutputPath))
							Weldatix.IO.FileSync.Delete(tmpOutputPath);
					}
					catch (System.Exception e)
					{
						log.Error(e.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Single-layer form of the batch overload, with the same rewrite steps: only the layer
		/// whose name equals layer gets updatedBlock, and all others are copied verbatim.
		/// </summary>
		public static void Update(string filePath, string layer, O3dBlock updatedBlock)
		{
			lock (lockObj)
			{
				bool operationSuccesful = false;

				FileStream input = null;
				FileStream output = null;

				string tmpOutputPath = Path.Combine(Path.GetDirectoryName(filePath), "_" + Path.GetFileName(filePath));

				try { 

					if (File.Exists(tmpOutputPath))
						Weldatix.IO.FileSync.Delete(tmpOutputPath);

					input = Weldatix.IO.FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
					output = Weldatix.IO.FileSync.Open(tmpOutputPath, FileMode.Create, FileAccess.Write, FileShare.None);

					BinaryReader reader = new BinaryReader(input);
					BinaryWriter writer = new BinaryWriter(output);

					uint magicNumber = reader.ReadUInt32();

					if (magicNumber != MeshUpdater.magicNumber)
						throw new System.Exception("File is not in 'Open3d' Format");

					uint versionNumber = reader.ReadUInt32();
					if (versionNumber != MeshUpdater.versionNumber)
						throw new System.Exception("File must be version " + MeshUpdater.versionNumber);

					writer.Write(MeshUpdater.magicNumber);
					writer.Write(MeshUpdater.versionNumber);

					int filePos = 0;
					O3dBlock block = null;
					bool run = true;
					do
					{
						block = Read(reader, ref filePos);

						if (block == null)
							break;

						if (((BlockLayer)block).ObjectLayer.Name != layer)
						{
							WriteTag(writer, block);
							string name = ((BlockLayer)block).ObjectLayer.Name;
							writer.Write(name);

							byte[] buffer = reader.ReadBytes(filePos + 4);
							writer.Write(buffer);
						}
						else
						{
							WriteTag(writer, block);

							//Write TagBlockSize and compute the new size
							long endBlockPosition = writer.BaseStream.Position - 4;

							//name
							writer.Write(((BlockLayer)block).ObjectLayer.Name);

							// matrix
							byte[] buffer = reader.ReadBytes(block.version == 2 ? 64 : 48);
							writer.Write(buffer);

							bool blockUpdated = false;

							bool readLayer = true;
							int layerPos = 0;
							do
							{ 
								//read a subBlock
								block = Read(reader, ref layerPos);

								if (block == null)
									break;

								if (block.type == BlockType.EndBlock)
									break;

								if (updatedBlock.type != block.type)
								{
									WriteTag(writer, block);
									buffer = reader.ReadBytes(block.len + 4);
									writer.Write(buffer);
								}
								else
								{
									reader.BaseStream.Seek(block.len + 4, SeekOrigin.Current);

									updatedBlock.Write(writer);

									blockUpdated = true;
								}
							}
							while (readLayer == true);

							if (blockUpdated == false)
							{
								updatedBlock.Write(writer);
							} 

							//Write new Layer Size
							long endPosition = writer.BaseStream.Position;
							writer.Seek((int)endBlockPosition, SeekOrigin.Begin);
							writer.Write((int)(endPosition - endBlockPosition - 4));
							writer.Seek((int)endPosition, SeekOrigin.Begin);

							//writer EOF tag
							writer.Write((short)BlockType.EndBlock);
							writer.Write((short)BlockType.Layer);
						}
					}
					while (run == true);

					operationSuccesful = true;
				}
				finally
				{
					Weldatix.IO.FileSync.Close(filePath, input);
					Weldatix.IO.FileSync.Close(tmpOutputPath, output);

					input = null;
					output = null;
				}

				if (operationSuccesful == true)
				{
					Weldatix.IO.FileSync.Copy(tmpOutputPath, filePath, true);

					try
					{
						if (File.Exists(tmpOutputPath))
							Weldatix.IO.FileSync.Delete(tmpOutputPath);
					}
					catch (System.Exception e)
					{
						log.Error(e.ToString());
					}
				}
			}
		}
	}
}
