/*
 * Reads, writes and patches a block-structured mesh file. Files start with a uint magic and a uint
 * version. Version 1 is a flat list of layers. Version 2 is a run of blocks, each framed by a
 * 7-byte header (short type, byte version, int length) and a 4-byte end marker. Version 3 adds an
 * encryption flag and, when it is set, a password hash and Rijndael-encrypted blocks. O3dWriter
 * and O3dReader serialize through O3dBlock.Write and O3dBlock.Read. MeshUpdater copies a version 2
 * file to a temporary file, swapping one child block type inside chosen layers, then copies it
 * back. Lengths are back-patched after each body, so writer streams must be seekable.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

using Weldatix.Open3D.MathLib;
using Weldatix.IO;

namespace Weldatix.Open3D.Storage.O3D
{
    /// <summary>
    /// Updates the blocks of layers in Open3D native files
    /// </summary>
    public class MeshUpdater
    {
        /// <summary>
        /// Write tag.
        /// </summary>
        /// <param name="writer">Writer.</param>
        /// <param name="block">Block.</param>
        public static void WriteTag(BinaryWriter writer, O3dBlock block)
        {
            // Writes the same 7-byte header that Read consumes: a 2-byte type, a 1-byte version
            // and a 4-byte length. The length is the block's stored len, which Update overwrites
            // afterwards for the layers it modifies.
            writer.Write((short)block.type);
            writer.Write(block.version);
            writer.Write(block.len);
        }

        #region Private Data
        /// <summary>
        /// Logs failures to remove the temporary file after a successful update.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger("MeshUpdater");
        /// <summary>
        /// Both Update overloads lock this shared object, so two updates in this process never use
        /// the same temporary copy at once.
        /// </summary>
        static string lockObj = Convert.ToString("");
        /// <summary>
        /// Expected first uint of every file. Update rejects files whose header differs and writes
        /// the value back unchanged.
        /// </summary>
        const uint magicNumber = 26214;	//'Open3d'
        /// <summary>
        /// Update accepts only this version, so version 1 and version 3 files are rejected before
        /// anything is copied.
        /// </summary>
        const uint versionNumber = 2;		//Last Version
        #endregion

        /// <summary>
        /// read a block
        /// </summary>
        static public O3dBlock Read(BinaryReader reader, ref int blockLen)
        {
            // Parses only the block header and leaves the body unread, so Update can copy or skip
            // it as raw bytes. The returned block's len is the header's length field.
            O3dBlock block = null;
            // At end of stream there is no block, and this null is how both Update loops learn to
            // stop.
            if (reader.BaseStream.Position == reader.BaseStream.Length)
                return null;
            int len = 0;
            BlockType type = (BlockType)reader.ReadInt16();
            byte version = 1;
            // An end marker carries no version or length field. Its type is followed directly by a
            // short naming the block being closed, so the marker is 4 bytes in all.
            if (type != BlockType.EndBlock)
            {
                version = reader.ReadByte();
                len = reader.ReadInt32();
            }

            // Only Layer blocks report leftover bytes. For every other type blockLen stays 0 and
            // callers use block.len instead.
            blockLen = 0;
            switch (type)
            {
                case BlockType.Layer:
                    block = new BlockLayer(version);
                    // The layer name sits at the start of the body and is counted in len, so the
                    // bytes it took are subtracted. Example: len 60 and the name "Box" (a 1-byte
                    // length prefix plus 3 chars) leave blockLen 56, with the reader just after
                    // the name.
                    long namePos = reader.BaseStream.Position;
                    ((BlockLayer)block).ObjectLayer.Name = reader.ReadString();
                    blockLen = len - (int)(reader.BaseStream.Position - namePos);
                    break;
                case BlockType.Faces:
                    block = new BlockFaces(version);
                    break;
                case BlockType.Material:
                    block = new BlockMaterial(version);
                    break;
                case BlockType.EndBlock:
                    // Reads the short after the marker, which names the block being closed.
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

            // For an end marker len stays 0.
            block.len = len;
            return block;
        }

        /// <summary>
        /// update a given file whit array of updated block
        /// </summary>
        static public void Update(string filePath, MeshUpdaterEntry[] updateArray)
        {
            lock (lockObj)
            {
                bool isok = false;
                FileStream readerFile = null;
                FileStream writerFile = null;
                // The temporary copy goes beside the original with an underscore prefix; for
                // example, mesh.o3d becomes _mesh.o3d in the same folder.
                string tmpFile = Path.Combine(Path.GetDirectoryName(filePath), "_" + Path.GetFileName(filePath));
                try
                {
                    if (File.Exists(tmpFile))
                    {
                        FileSync.Delete(tmpFile);
                    }
                    // The source is opened read-only with read sharing. The temporary file is
                    // opened for writing with no sharing, so other opens of the half-written copy
                    // fail.
                    readerFile = FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    writerFile = FileSync.Open(tmpFile, FileMode.Create, FileAccess.Write, FileShare.None);
                    BinaryReader reader = new BinaryReader(readerFile);
                    BinaryWriter writer = new BinaryWriter(writerFile);
                    // A header mismatch throws inside try, so the finally block still closes both
                    // streams and the original file is left as it was.
                    uint magic = reader.ReadUInt32();
                    if (magic != magicNumber)
                        throw new Exception("File is not in 'Open3d' Format");
                    uint version = reader.ReadUInt32();
                    if (version != versionNumber)
                        throw new Exception("File must be version " + versionNumber);
                    // The header is copied unchanged, so the output is still a version 2 file.
                    writer.Write(magicNumber);
                    writer.Write(versionNumber);
                    int len = 0;
                    byte[] buf;
                    O3dBlock block = null;
                    bool doLoop = true;
                    // Runs once per top-level block and ends only when Read returns null at end of
                    // stream. Each top-level block is handled as a layer.
                    while (doLoop)
                    {
                        block = MeshUpdater.Read(reader, ref len);
                        if (block == null)
                        {
                            break;
                        }
                        // The cast throws InvalidCastException if a top-level block is not a
                        // Layer, which aborts the whole update.
                        BlockLayer currentLayer = (BlockLayer)block;
                        O3dBlock updated = null;
                        // Layer names are compared ordinally and case-sensitively. If several
                        // entries name the same layer, the last one in the array wins, so each
                        // layer gets at most one replacement block.
                        foreach (MeshUpdaterEntry entry in updateArray)
                        {
                            if (entry.layer == currentLayer.ObjectLayer.Name)
                                updated = entry.updatedBlock;
                        }
                        if (updated == null)
                        {
                            // copy the existing layer
                            WriteTag(writer, block);
                            String layerName = ((BlockLayer)block).ObjectLayer.Name;
                            writer.Write(layerName);
                            // Copies the rest of the layer body plus its 4-byte end marker.
                            // Continuing the Read example, blockLen 56 reads 60 bytes: 56 body
                            // bytes and the marker.
                            buf = reader.ReadBytes(len + 4);
                            writer.Write(buf);
                        }
                        else
                        {
                            // update the layer
                            WriteTag(writer, block);
                            // WriteTag has just written the old 4-byte length. pos points at it so
                            // it can be overwritten once the new body size is known.
                            long pos = writer.BaseStream.Position - 4; // remember where to write block len
                            writer.Write(((BlockLayer)block).ObjectLayer.Name);
                            // A fixed 48 bytes between the name and the child blocks is copied
                            // verbatim; only the child blocks are examined.
                            buf = reader.ReadBytes(48);
                            writer.Write(buf);
                            bool found = false;
                            bool doLoop2 = true;
                            int len2 = 0;
                            // Walks the layer's child blocks until the layer's end marker or end
                            // of stream.
                            while (doLoop2)
                            {
                                block = Read(reader, ref len2);
                                if (block == null)
                                {
                                    break;
                                }

                                // The layer's end marker has been consumed here and is written
                                // again after the loop.
                                if (block.type == BlockType.EndBlock)
                                {
                                    break;
                                }
                                // Children of other types are copied byte for byte, with their
                                // headers and end markers.
                                if (block.type != updated.type)
                                {
                                    WriteTag(writer, block);
                                    buf = reader.ReadBytes(block.len + 4);
                                    writer.Write(buf);
                                    continue;
                                }
                                // Skips the old child body and its end marker. updated.Write then
                                // emits a fresh header, body and marker. Every child of the
                                // matching type is replaced, so two such children yield two copies
                                // of the updated block.
                                reader.BaseStream.Seek(block.len + 4, SeekOrigin.Current);
                                updated.Write(writer);
                                found = true;
                            }
                            // A layer with no child of this type gets the updated block appended
                            // after its other children.
                            if (!found)
                            {
                                updated.Write(writer);
                            }

                            // write the layer block len
                            long cur = writer.BaseStream.Position;
                            // Back-patches the layer length: the bytes from just after the length
                            // field to the current end. Example: pos 11 and cur 211 give 211 - 11
                            // - 4 = 196. That covers the name, the 48-byte section and the
                            // children, but not the end marker written next.
                            writer.Seek((int)pos, SeekOrigin.Begin);
                            writer.Write((int)(cur - pos - 4));
                            writer.Seek((int)cur, SeekOrigin.Begin);
                            // Closes the layer with its 4-byte end marker: EndBlock followed by
                            // Layer.
                            writer.Write((short)BlockType.EndBlock);
                            writer.Write((short)BlockType.Layer);
                        }
                    }
                    // Reached only when every block was processed without throwing.
                    isok = true;
                }
                finally
                {
                    // Both streams are closed before any copy, so the temporary file can be copied
                    // over the original and then deleted.
                    FileSync.Close(filePath, readerFile); readerFile = null;
                    FileSync.Close(tmpFile, writerFile); writerFile = null;
                }
                // On failure the exception propagates after the finally block. The original stays
                // untouched and the temporary file is left in place.
                if (isok)
                {
                    FileSync.Copy(tmpFile, filePath, true);
                    try
                    {
                        if (File.Exists(tmpFile))
                        {
                            FileSync.Delete(tmpFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The original already holds the new data, so a failed cleanup is only
                        // logged.
                        log.Error(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// update a given file at a specific layer whit the updated block
        /// </summary>
        static public void Update(string filePath, String layer, O3dBlock updatedBlock)
        {
            // Same algorithm as the array overload, for a single layer name and a single
            // replacement block.
            lock (lockObj)
            {
                bool isok = false;
                FileStream readerFile = null;
                FileStream writerFile = null;
                string tmpFile = Path.Combine(Path.GetDirectoryName(filePath), "_" + Path.GetFileName(filePath));
                try
                {
                    if (File.Exists(tmpFile))
                    {
                        FileSync.Delete(tmpFile);
                    }

                    readerFile = FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    writerFile = FileSync.Open(tmpFile, FileMode.Create, FileAccess.Write, FileShare.None);
                    BinaryReader reader = new BinaryReader(readerFile);
                    BinaryWriter writer = new BinaryWriter(writerFile);
                    uint magic = reader.ReadUInt32();
                    if (magic != magicNumber)
                        throw new Exception("File is not in 'Open3d' Format");
                    uint version = reader.ReadUInt32();
                    if (version != versionNumber)
                        throw new Exception("File must be version " + versionNumber);
                    writer.Write(magicNumber);
                    writer.Write(versionNumber);
                    int len = 0;
                    byte[] buf;
                    O3dBlock block = null;
                    bool doLoop = true;
                    while (doLoop)
                    {
                        block = MeshUpdater.Read(reader, ref len);
                        if (block == null)
                        {
                            break;
                        }
                        // Ordinal, case-sensitive comparison. Every top-level layer with this name
                        // is updated, not only the first.
                        if (((BlockLayer)block).ObjectLayer.Name != layer)
                        {
                            // copy the existing layer
                            WriteTag(writer, block);
                            String layerName = ((BlockLayer)block).ObjectLayer.Name;
                            writer.Write(layerName);
                            buf = reader.ReadBytes(len + 4);
                            writer.Write(buf);
                        }
                        else
                        {
                            // update the layer
                            WriteTag(writer, block);
                            long pos = writer.BaseStream.Position - 4; // remember where to write block len
                            writer.Write(((BlockLayer)block).ObjectLayer.Name);
                            buf = reader.ReadBytes(48);
                            writer.Write(buf);
                            bool found = false;
                            bool doLoop2 = true;
                            int len2 = 0;
                            while (doLoop2)
                            {
                                block = Read(reader, ref len2);
                                if (block == null)
                                {
                                    break;
                                }

                                if (block.type == BlockType.EndBlock)
                                {
                                    break;
                                }
                                // Only children whose type equals updatedBlock.type are replaced;
                                // the block version is not compared.
                                if (block.type != updatedBlock.type)
                                {
                                    WriteTag(writer, block);
                                    buf = reader.ReadBytes(block.len + 4);
                                    writer.Write(buf);
                                    continue;
                                }
                                reader.BaseStream.Seek(block.len + 4, SeekOrigin.Current);
                                updatedBlock.Write(writer);
                                found = true;
                            }
                            if (!found)
                            {
                                updatedBlock.Write(writer);
                            }

                            // write the layer block len
                            long cur = writer.BaseStream.Position;
                            writer.Seek((int)pos, SeekOrigin.Begin);
                            writer.Write((int)(cur - pos - 4));
                            writer.Seek((int)cur, SeekOrigin.Begin);
                            writer.Write((short)BlockType.EndBlock);
                            writer.Write((short)BlockType.Layer);
                        }
                    }
                    isok = true;
                }
                finally
                {
                    FileSync.Close(filePath, readerFile); readerFile = null;
                    FileSync.Close(tmpFile, writerFile); writerFile = null;
                }
                if (isok)
                {
                    FileSync.Copy(tmpFile, filePath, true);
                    try
                    {
                        if (File.Exists(tmpFile))
                        {
                            FileSync.Delete(tmpFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }
            }
        }
    }

    #region Internal Classes
    /// <summary>
    /// This is a virtual class that is used as base for all blocks used to 
    /// inform the loader about file data
    /// </summary>
    public abstract class O3dBlock
    {
        /// <summary>
        /// One logger shared by all block subclasses.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(BlockLayer));
        /// <summary>
        /// Written as a short in the header and repeated in the end marker.
        /// </summary>
        public BlockType type;
        public byte version;
        /// <summary>
        /// Body length in bytes, excluding the 7-byte header and the 4-byte end marker. It is set
        /// from the header on read and back-patched by Write.
        /// </summary>
        public int len;
        /// <summary>
        /// Set by Write before OnWrite runs, so WriteV and subclass body writing work only during
        /// Write.
        /// </summary>
        protected BinaryWriter writer;

        /// <summary>
        /// Subclasses write only the body here; Write supplies the header, the length and the end
        /// marker.
        /// </summary>
        protected abstract void OnWrite();
        /// <summary>
        /// Parses the body that follows the header; O3dBlock.Read passes stopOnError through from
        /// the loader.
        /// </summary>
        public abstract void OnRead(BinaryReader reader, bool stopOnError);

        /// <summary>
        /// A 4-byte scratch buffer for ReadV and WriteV, shared by all calls on this instance.
        /// </summary>
        private byte[] buffer = new byte[4];

        public O3dBlock(BlockType type, byte version)
        {
            this.type = type;
            this.version = version;
        }

        // Reverse the byte order
        private void revbytes(byte[] bp, int elsize, int elcount)
        {
            // Reverses each of elcount elements of elsize bytes in place. With elsize 4, [a,b,c,d]
            // becomes [d,c,b,a]: bytes 0 and 3 swap, then 1 and 2.
            byte tmp;
            int loCtr = 0;
            int hiCtr;

            if (elsize == 2)
            {
                hiCtr = 1;
                while (elcount-- > 0)
                {
                    tmp = bp[hiCtr];
                    bp[hiCtr] = bp[loCtr];
                    bp[loCtr] = tmp;
                    loCtr += 2;
                    hiCtr += 2;
                }
            }
            else
            {
                while (elcount-- > 0)
                {
                    hiCtr = loCtr + elsize - 1;
                    while (loCtr < hiCtr)
                    {
                        tmp = bp[hiCtr];
                        bp[hiCtr] = bp[loCtr];
                        bp[loCtr] = tmp;
                        loCtr += 1;
                        hiCtr -= 1;
                    }
                    // After the swaps loCtr is half an element in, so adding elsize/2 moves it to
                    // the next element. With elsize 4 it goes from 2 to 4.
                    loCtr += elsize >> 1;
                }
            }
        }
        /// <summary>
        /// Reads a variable-length unsigned value stored big-endian. A first byte other than 0xFF
        /// means a 2-byte value, so 01 02 gives 258. A first byte of 0xFF is followed by 3 bytes,
        /// so FF 01 11 70 gives 0x011170 = 70000. The reversal lets BitConverter on a little-endian
        /// host see the low byte first.
        /// </summary>
        protected int ReadV(BinaryReader reader)
        {
            reader.Read(buffer, 0, 1);
            if (buffer[0] != 0xFF)
            {
                reader.Read(buffer, 1, 1);
                revbytes(buffer, 2, 1);
                return BitConverter.ToUInt16(buffer, 0);
            }
            else
            {
                reader.Read(buffer, 1, 3);
                revbytes(buffer, 4, 1);
                // After the reversal, the 0xFF flag has landed in the top byte; clearing it leaves
                // a 24-bit value.
                buffer[3] = 0;
                return BitConverter.ToInt32(buffer, 0);
            }
        }

        /// <summary>
        /// Inverse of ReadV. Below 0xFF00 the high byte is at most 0xFE, so a 2-byte value never
        /// starts with the 0xFF flag. Larger values take the flag plus their low three bytes, so
        /// only values under 16,777,216 round-trip.
        /// </summary>
        protected void WriteV(int val)
        {
            if (val < 0xFF00)
            {
                buffer[0] = (byte)(val >> 8);
                buffer[1] = (byte)(val & 0xff);
                writer.Write(buffer, 0, 2);
            }
            else
            {
                byte[] bt = BitConverter.GetBytes(val);
                buffer[0] = 0xFF;
                buffer[1] = bt[2];
                buffer[2] = bt[1];
                buffer[3] = bt[0];
                writer.Write(buffer, 0, 4);
            }
        }

        /// <summary>
        /// Serializes the header, body and end marker. The length is unknown until OnWrite
        /// finishes, so a zero placeholder is written and patched afterwards, which needs a
        /// seekable stream.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            long lenPos = 0;
            this.writer = writer;
            writer.Write((short)type);
            writer.Write(version);
            lenPos = writer.BaseStream.Position;
            writer.Write((int)0);
            // call virtual
            OnWrite();
            long end = writer.BaseStream.Position;
            writer.Seek((int)lenPos, SeekOrigin.Begin);
            // Example: lenPos 100 and end 124 store 124 - 100 - 4 = 20, the body size alone.
            writer.Write((int)(end - lenPos - 4));
            writer.Seek((int)end, SeekOrigin.Begin);
            // The end marker is EndBlock followed by this block's type: 4 bytes not counted in
            // len.
            writer.Write((short)BlockType.EndBlock);
            writer.Write((short)type);
        }

        /// <summary>
        /// Unlike MeshUpdater.Read, this returns null for unknown types and, with doRead, parses
        /// the body through OnRead. With doRead false the reader is left just after the header.
        /// </summary>
        static public O3dBlock Read(BinaryReader reader, bool doRead, bool stopOnError)
        {
            O3dBlock block = null;
            if (reader.BaseStream.Position == reader.BaseStream.Length)
                return null;
            long pos = reader.BaseStream.Position;
            int len = 0;
            BlockType type = (BlockType)reader.ReadInt16();
            byte version = 1;
            if (type != BlockType.EndBlock)
            {
                version = reader.ReadByte();
                len = reader.ReadInt32();
            }

            switch (type)
            {
                case BlockType.Layer:
                    block = new BlockLayer(version);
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
                // An unknown type stops reading; ReadVersion2 treats the null as the end of the
                // layer list.
                default:
                    return null;
            }
            if (block == null)
            {
                log.Error("Find null block, skip layer ");
                reader.BaseStream.Position = pos; //skip empty block
            }

            block.len = len;
            if (doRead)
                block.OnRead(reader, stopOnError);

            return block;
        }
    }

    /// <summary>
    /// Reference to a layer by its name.
    /// </summary>
    public class O3dIOReference
    {
        /// <summary>
        /// Name of the referenced layer.
        /// </summary>
        public string layer; 
        public O3dIOReference(string layer)
        {
            this.layer = layer;
        }
    }

    /// <summary>
    /// Positions of the vertex and triangle data of a layer.
    /// </summary>
    public class O3dIOLayer
    {
        /// <summary>
        /// Stream offsets of a layer's vertex data and triangle data.
        /// </summary>
        public long vertexPos;
        public long triPos;
        public O3dIOLayer(long vertexPos, long triPos)
        {
            this.vertexPos = vertexPos;
            this.triPos = triPos;
        }
    }

    /// <summary>
    /// 'Open3d' file format.
    /// </summary>
    public class O3dReader : ObjectReader
    {
        #region Private Data
        /// <summary>
        /// Must equal the value that O3dWriter writes.
        /// </summary>
        const uint magicNumber = 26214;	//'Open3d'
        /// <summary>
        /// Version of the last file read by LoadLayers or GetGeometryHash; ReadLayers uses it to
        /// choose the parser.
        /// </summary>
        int version;
        /// <summary>
        /// Reset by every LoadLayers call and set from the file only for version 3 and above.
        /// </summary>
        bool encrypted = false;
        #endregion

        #region Public Properties
        public bool Encrypted
        {
            get { return encrypted; }
            set { encrypted = value; }
        }
        #endregion

        /// <summary>
        /// Reports the version of the most recently read file, or 0 before any read.
        /// </summary>
        public override int Version { get { return version; } }

        public override ObjectFormat[] InputFormats { get { return new ObjectFormat[] { new ObjectFormat("Synolin", ".o3d") }; } }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode { get { return LoadOptionsAssemblyMode.Layers_Pure; } }

        #region Constructors
        public O3dReader()
        {
        }
        #endregion

        #region Helper Methods
        protected override ObjectLayer[] LoadLayers(
            Stream _reader,
            ObjectFormat objectFormat,
            bool normalizeLayerNames,
            TextDecodingMode textDecodeName,
            string password,
            bool stopOnError)
        {
            // Validates the header and checks the password for encrypted files. It then parses
            // layers from either the raw stream or a decrypted in-memory copy.
            BinaryReader reader = new BinaryReader(_reader);
            ArrayList layers = new ArrayList();
            uint magic = reader.ReadUInt32();
            if (magic != magicNumber)
                throw new Exception("File is not in 'Open3d' Format");
            version = (int)reader.ReadUInt32();
            encrypted = false;

            // Only version 3 and later carry the encryption flag; older headers go straight to the
            // layer data.
            if (version >= 3)
            {
                encrypted = reader.ReadBoolean();
                if (encrypted)
                {
                    // An encrypted file with a null or empty password fails before the stored hash
                    // is read.
                    if (string.IsNullOrEmpty(password)) throw new WrongPasswordException();
                    // The stored 16-byte MD5 of the password must match the hash of the given
                    // password.
                    byte[] storedPasswordHash = reader.ReadBytes(16);
                    byte[] givenPasswordHash = O3dWriter.CalculatePasswordHash(password);
                    if (!ByteArraysEquals(storedPasswordHash, givenPasswordHash))
                        throw new WrongPasswordException();
                }
            }


            // The remaining bytes are all decrypted into memory before parsing, so the whole
            // decrypted file is held in memory.
            if (encrypted)
            {
                using (MemoryStream decryptedData = new MemoryStream())
                {
                    CryptoStream decryptionStream = GetDecryptionStream(decryptedData, password);
                    O3dWriter.CopyStream(_reader, decryptionStream);
                    // FlushFinalBlock processes the last padded block; without it the tail of the
                    // decrypted data would be missing.
                    decryptionStream.FlushFinalBlock();

                    // Rewinds so parsing starts at the first decrypted byte.
                    decryptedData.Position = 0;
                    BinaryReader oldReader = new BinaryReader(decryptedData);
                    ReadLayers(layers, oldReader, normalizeLayerNames, stopOnError);
                    
                    decryptedData.Close();
                }
            }
            else
                ReadLayers(layers, reader, normalizeLayerNames, stopOnError);

            return (ObjectLayer[])layers.ToArray(typeof(ObjectLayer));
        }


        /// <summary>
        /// Byte-by-byte equality; arrays of different lengths are unequal.
        /// </summary>
        bool ByteArraysEquals(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;
            return true;
        }

        protected virtual void ReadLayers(ArrayList layers, BinaryReader reader, bool normalizeLayerNames, bool stopOnError)
        {
            // Version 3 files, encrypted or not, use the version 2 block parser. Version 0, or a
            // value that becomes negative in the int cast, throws.
            if (version == 1)
                ReadVersion1(layers, reader, normalizeLayerNames);
            else if (version >= 2)
                ReadVersion2(layers, reader, normalizeLayerNames, stopOnError);
            else
                throw new Exception("File have bad version");
        }

        private static CryptoStream GetDecryptionStream(Stream outputDecryptedData, string password)
        {
            // Key and IV come from the same derivation the writer uses, so a file decrypts
            // correctly only with the password it was written with.
            Rijndael rj = Rijndael.Create();

            byte[] key, iv;
            O3dWriter.ConvertPassword2KeyAndIV(password, out key, out iv);

            rj.Key = key;
            rj.IV = iv;

            // In write mode, ciphertext written into this stream comes out as plaintext in
            // outputDecryptedData.
            CryptoStream decryptor = new CryptoStream(outputDecryptedData, rj.CreateDecryptor(), CryptoStreamMode.Write);
            return decryptor;
        }

        private void ReadVersion1(ArrayList layers, BinaryReader reader, bool normalizeLayerNames)
        {
            string name;
            // Per-entry layout: name, 12 transform floats, ambient and diffuse RGB, vertex count
            // and xyz floats, then triangle count and indices.
            uint entriesCount = reader.ReadUInt32();
            for (int j = 0; j < entriesCount; j++)
            {
                name = reader.ReadString();
                Matrix4 xform = new Matrix4();

                // Fills rows 0 to 3 of the matrix, columns 0 to 2 only; the fourth column keeps
                // whatever new Matrix4() set.
                xform.m00 = reader.ReadSingle();
                xform.m01 = reader.ReadSingle();
                xform.m02 = reader.ReadSingle();

                xform.m10 = reader.ReadSingle();
                xform.m11 = reader.ReadSingle();
                xform.m12 = reader.ReadSingle();

                xform.m20 = reader.ReadSingle();
                xform.m21 = reader.ReadSingle();
                xform.m22 = reader.ReadSingle();

                xform.m30 = reader.ReadSingle();
                xform.m31 = reader.ReadSingle();
                xform.m32 = reader.ReadSingle();

                // read material
                MaterialStorage material = new MaterialStorage();
                material.AmbientColor.red = reader.ReadSingle();
                material.AmbientColor.green = reader.ReadSingle();
                material.AmbientColor.blue = reader.ReadSingle();

                material.DiffuseColor.red = reader.ReadSingle();
                material.DiffuseColor.green = reader.ReadSingle();
                material.DiffuseColor.blue = reader.ReadSingle();

                // Version 1 stores no material name, so one is built from the entry index, for
                // example Material_0.
                material.Name = "Material_" + j;

                // read vertices
                uint vNum = reader.ReadUInt32();
                float[] verts = new float[vNum * 3];
                for (int i = 0, k = 0; i < vNum; i++, k += 3)
                {
                    verts[k] = reader.ReadSingle();
                    verts[k + 1] = reader.ReadSingle();
                    verts[k + 2] = reader.ReadSingle();
                }

                // read triangle

                uint triNum = reader.ReadUInt32();
                int[] faces = new int[triNum * 3];
                int v = 0;
                // Index width depends on the vertex count. With 1000 vertices, indices are read as
                // 16 bits, 6 bytes per triangle. With 70000 vertices they are read as 32 bits, 12
                // bytes per triangle.
                if (vNum < 65535)
                {
                    for (int i = 0; i < triNum; i++)
                    {
                        faces[v++] = reader.ReadUInt16();
                        faces[v++] = reader.ReadUInt16();
                        faces[v++] = reader.ReadUInt16();
                    }
                }
                else
                {
                    for (int i = 0; i < triNum; i++)
                    {
                        faces[v++] = (int)reader.ReadUInt32();
                        faces[v++] = (int)reader.ReadUInt32();
                        faces[v++] = (int)reader.ReadUInt32();
                    }
                }

                ObjectLayer layer = new ObjectLayer();
                layer.Name = GetLayerName(name, normalizeLayerNames);
                layer.Vertices = verts;
                layer.Faces = faces;
                layer.Material = material;
                layer.Transform = xform;
                // Bounds are computed only after vertices and transform are set.
                layer.BuildBound();
                layers.Add(layer);
            }
        }


        private void ReadVersion2(ArrayList layers, BinaryReader reader, bool normalizeLayerNames, bool stopOnError)
        {
            O3dBlock block = null;
            // Reads top-level blocks with their bodies until end of stream or an unknown type.
            // Each block must be a Layer, otherwise the cast throws.
            do
            {
                block = O3dBlock.Read(reader, true, stopOnError);
                if (block != null)
                    layers.Add(((BlockLayer)block).ObjectLayer);
            } while (block != null);
        }


        /// <summary>
        /// Computes a SHA-1 hash over a version 2 file's contents after its 8-byte header; other
        /// versions throw. It also sets version as a side effect.
        /// </summary>
        public byte[] GetGeometryHash(string filePath)
        {
            FileStream readerFile = null;
            BinaryReader reader = null;
            try
            {
                SHA1CryptoServiceProvider SHA1 = new SHA1CryptoServiceProvider();

                readerFile = FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(readerFile);
                uint magic = reader.ReadUInt32();
                if (magic != magicNumber)
                    throw new Exception("File is not in 'Open3d' Format");
                version = (int)reader.ReadUInt32();
                if (version == 2)
                {
                    // Sized to the full file length, which leaves room for everything after the
                    // header.
                    byte[] bytesToHash = new byte[new FileInfo(filePath).Length];

                    int chunkSize = 32768; 
                    byte[] buffer = new byte[chunkSize]; 

                    int counter = 0; 
                    int currentReadedBlockSize = 0;
                    do
                    { 
                        // Reads in 32 KB chunks until Read returns 0.
                        currentReadedBlockSize = reader.Read(buffer, 0, buffer.Length);  
          
                        if (currentReadedBlockSize == 0) 
                            break;

                        Array.Copy(buffer, 0, bytesToHash, counter, currentReadedBlockSize);
                        counter += currentReadedBlockSize;
                    } while (currentReadedBlockSize != 0);

                    return SHA1.ComputeHash(bytesToHash, 8, counter);
                }
                else
                    throw new Exception("Cannot conpute feometry hashon old O3D format");
            }
            finally
            {
                 // Closing the reader also closes the file stream it wraps, before FileSync.Close
                 // runs.
                 if (reader != null) reader.Close();
                 FileSync.Close(filePath, readerFile);
            }
        }
        #endregion
    }

    /// <summary>
    /// saving of Open3d's format in both versions: 2 for old file format, and 3 for encrypted format
    /// </summary>
    public class O3dWriter : ObjectWriter
    {
        #region Const
        /// <summary>
        /// Same magic value the reader checks.
        /// </summary>
        const uint magicNumber = 26214;	//'Open3d'
        /// <summary>
        /// Written only for encrypted saves; plain saves write 2.
        /// </summary>
        const uint versionNumber = 3;		//Last Version
        #endregion

        #region Public Properties
        public override ObjectFormat[] OutputFormats { get { return new ObjectFormat[] { new ObjectFormat("Matador", ".o3d") }; } }
        #endregion

        #region Constructors
        public O3dWriter()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes a version 2 header and the first layer whose Id equals layerId, then returns
        /// true. If none matches, it returns false with only the header written.
        /// </summary>
        protected override bool Save(ObjectMesh obj,
            Stream stream, ObjectFormat format, int layerId)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            //write file header
            writer.Write(magicNumber);
            writer.Write(2u);

            foreach (ObjectLayer layer in obj.Layers)
            {
                if (layer.Id == layerId)
                {
                    BlockLayer block = new BlockLayer(layer);
                    block.Write(writer);
                    return true;
                }
            }
            return false;
        }

        protected override void Save(
            ObjectMesh obj,
            Stream stream,
            ObjectFormat format,
            string password)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // A null or empty password gives a plain version 2 file; anything else gives version 3
            // with the flag and the hash.
            bool isEncrypted = !string.IsNullOrEmpty(password);

            //write file header
            writer.Write(magicNumber);

            if (isEncrypted)
            {
                writer.Write(versionNumber);
                writer.Write(isEncrypted);
                // The 16-byte MD5 lets the reader reject a wrong password before decrypting.
                writer.Write(CalculatePasswordHash(password));
            }
            else
                writer.Write(2u);

            if (isEncrypted)
            {
                // Layers are written to memory first because block lengths are back-patched by
                // seeking, which a CryptoStream cannot do.
                using (MemoryStream decryptedData = new MemoryStream())
                {
                    using (BinaryWriter decryptedDataWriter = new BinaryWriter(decryptedData))
                    {
                        WriteLayersToStream(obj, decryptedDataWriter);
                        decryptedDataWriter.Flush();
                        // Encrypted bytes go straight into the output stream, right after the
                        // header.
                        CryptoStream encryptionStream = GetEncryptionStream(stream, password);

                        decryptedData.Position = 0;
                        CopyStream(decryptedData, encryptionStream);
                        // Writes the final padded block; the output stream itself is not closed
                        // here.
                        encryptionStream.FlushFinalBlock();
                    }
                }
            }
            else
            {
                WriteLayersToStream(obj, writer);
            }
        }


        /// <summary>
        /// A hook called before the layers are written; it is empty here, so base files contain
        /// layer blocks only.
        /// </summary>
        protected virtual void WriteObjectDataToStream(ObjectMesh obj, BinaryWriter writer)
        {
        }

        /// <summary>
        /// Each layer becomes one top-level Layer block, in obj.Layers order.
        /// </summary>
        protected virtual void WriteLayersToStream(ObjectMesh obj, BinaryWriter writer)
        {
            WriteObjectDataToStream(obj, writer);
            foreach (ObjectLayer layer in obj.Layers)
            {
                BlockLayer block = new BlockLayer(layer);
                block.Write(writer);
            }
        }

        public static CryptoStream GetEncryptionStream(Stream inputPlainData, string password)
        {
            byte[] key, iv;
            ConvertPassword2KeyAndIV(password, out key, out iv);
            Rijndael rj = Rijndael.Create();
            rj.Key = key;
            rj.IV = iv;
            CryptoStream encryptor = new CryptoStream(inputPlainData, rj.CreateEncryptor(), CryptoStreamMode.Write);
            return encryptor;
        }

        /// <summary>
        /// Derives both values from the password with PBKDF2 and a fixed salt. The first 32 bytes
        /// become the key and the next 16 the IV. Reader and writer both call this method, so they
        /// agree.
        /// </summary>
        public static void ConvertPassword2KeyAndIV(string password, out byte[] key, out byte[] iv)
        {
            byte[] salt = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10 };
            Rfc2898DeriveBytes saltyRij = new Rfc2898DeriveBytes(password, salt);
            key = saltyRij.GetBytes(32);
            iv = saltyRij.GetBytes(16);
        }

        /// <summary>
        /// Copies input to output in 32 KB chunks until Read returns 0; neither stream is flushed
        /// or closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buf = new byte[32768];
            int read;
            while ((read = input.Read(buf, 0, buf.Length)) > 0)
            {
                output.Write(buf, 0, read);
            }
        }


        /// <summary>
        /// The 16-byte MD5 of the password's ASCII bytes, as stored in version 3 headers.
        /// </summary>
        public static byte[] CalculatePasswordHash(string password)
        {
            MD5 hasher = MD5.Create();
            byte[] data = System.Text.Encoding.ASCII.GetBytes(password);
            return hasher.ComputeHash(data);
        }

        #endregion

    }

    #endregion
}
