/*
 * Wraps a binary reader so the bytes of one tagged, length-prefixed chunk can be read while
 * keeping a running count of consumed bytes against the chunk's padded size. A constructor
 * consumes the chunk's ID and length header, and for the main form it also checks the form type.
 * NextSubChunk then walks the children in order, skipping whatever the caller left unread in the
 * previous child before it reads the next header. Only the Read methods on this class update the
 * count, so reading straight from the shared reader puts Skip, Back and NextSubChunk out of step
 * with the stream.
 */
using System;
using System.Text;
using System.Collections;

namespace Weldatix.Open3D.Storage.LWO.LWO_v2
{
    public class Chunk
    {
        /// <summary>
        /// Bytes of this chunk not yet consumed; the header counts in both size and bytesRead.
        /// </summary>
        public int BytesToread { get { return size - bytesRead; } }

        public LWOObjectChunkID ID;
        /// <summary>
        /// Total chunk length including its header, rounded up to an even number.
        /// </summary>
        public int size;
        /// <summary>
        /// Bytes consumed so far, starting at the header length; each Read method adds to it.
        /// </summary>
        public int bytesRead;

        protected LWOBinaryReader reader;

        /// <summary>
        /// Child returned by the last NextSubChunk call, kept so its unread remainder can be
        /// skipped before the next child is read.
        /// </summary>
        Chunk curSubChunk = null;

        protected Chunk() { }
        public Chunk(LWOBinaryReader reader, bool mainCrunch)
            : this(reader, mainCrunch, false)
        {
        }
        /// <summary>
        /// Reads the header at the current stream position. Ordinary chunks carry a 32-bit length
        /// and an 8-byte header, sub-chunks a 16-bit length and a 6-byte header. The stored length
        /// excludes the header, so the header is added back, and an odd total gets one pad byte: a
        /// 16-bit length of 5 gives 5 + 6 = 11, rounded to 12, with bytesRead 6.
        /// </summary>
        public Chunk(LWOBinaryReader reader, bool mainCrunch, bool subChunk)
        {
            this.reader = reader;
            ID = (LWOObjectChunkID)(int)reader.ReadUInt32();
            if (!subChunk)
            {
                size = (int)reader.ReadUInt32() + 8;
                if (size % 2 != 0)
                    size++;
                bytesRead = 8;

            }
            else
            {
                size = (int)reader.ReadUInt16() + 6;
                if (size % 2 != 0)
                    size++;
                bytesRead = 6;

            }

            // The main form follows its header with a 4-byte form type, which is counted as read.
            if (mainCrunch)
            {
                LWOObjectChunkID type = (LWOObjectChunkID)(int)reader.ReadUInt32();
                if ((type != LWOObjectChunkID.ID_LWO2) && (type != LWOObjectChunkID.ID_LWOB))
                    throw new Exception("Format Unknown");

                bytesRead += 4;
            }
        }
        /// <summary>
        /// Builds a chunk whose header the caller has already consumed; nothing is read from the
        /// stream.
        /// </summary>
        public Chunk(LWOBinaryReader reader, LWOObjectChunkID id, int size, int bytesRead)
        {
            this.ID = id;
            this.size = size;
            this.bytesRead = bytesRead;
            this.reader = reader;
        }

        /// <summary>
        /// Reverses byte order in place for elcount consecutive elements of elsize bytes each. Size
        /// 2 swaps each pair. Other sizes swap from both ends inward; lo has then moved half an
        /// element, so adding elsize &gt;&gt; 1 lands on the next element (for 4 bytes, lo goes 0
        /// to 2, then to 4).
        /// </summary>
        private void revbytes(byte[] bp, int elsize, int elcount)
        {
            byte tmp;
            int lo = 0;
            int plo;
            if (elsize == 2)
            {
                plo = 1;
                while (elcount-- > 0)
                {
                    tmp = bp[plo];
                    bp[plo] = bp[lo];
                    bp[lo] = tmp;
                    lo += 2;
                    plo += 2;
                }
            }
            else
            {
                while (elcount-- > 0)
                {
                    plo = lo + elsize - 1;

                    while (lo < plo)
                    {
                        tmp = bp[plo];
                        bp[plo] = bp[lo];
                        bp[lo] = tmp;
                        lo++;
                        plo--;
                    }
                    lo += elsize >> 1;
                }
            }

        }

        #region refactoring
        /// <summary>
        /// Adds the current child's full size to this chunk's count without moving the stream, for
        /// callers that consumed the child themselves.
        /// </summary>
        public void FillSubChunk()
        {
            if (curSubChunk != null)
            {
                bytesRead += curSubChunk.size;
            }
        }
        public Chunk NextSubChunk()
        {
            return NextSubChunk(false);
        }
        /// <summary>
        /// Returns null once the count reaches size. It first skips the rest of the previous child
        /// and adds that child's whole size, header included, so the count matches the next
        /// header's position. The subChunk flag selects the 6-byte header form.
        /// </summary>
        public Chunk NextSubChunk(bool subChunk)
        {
            if (bytesRead < size)
            {
                if (curSubChunk != null)
                {
                    curSubChunk.Skip();
                    bytesRead += curSubChunk.size;
                }

                if (bytesRead < size)
                    curSubChunk = new Chunk(reader, false, subChunk);
                else
                    curSubChunk = null;
            }
            else
                curSubChunk = null;

            return curSubChunk;
        }
        /// <summary>
        /// Rewinds to just after an 8-byte header so the body can be read again.
        /// </summary>
        public void Back()
        {
            reader.Seek(-(bytesRead - 8));
            bytesRead = 8;
        }

        public void Back(int len)
        {
            reader.Seek(-len);
            bytesRead -= len;
        }

        /// <summary>
        /// Seeks past the unread remainder, pad byte included, and marks the chunk fully read.
        /// </summary>
        protected void Skip()
        {
            reader.Seek(size - bytesRead);
            bytesRead += (size - bytesRead);
        }

        public int ReadInt32()
        {
            bytesRead += 4;
            return reader.ReadInt32();
        }

        public short ReadInt16()
        {
            bytesRead += 2;
            return reader.ReadInt16();
        }

        public ushort ReadUInt16()
        {
            bytesRead += 2;
            return reader.ReadUInt16();
        }

        public float ReadSingle()
        {
            bytesRead += 4;
            return reader.ReadSingle();
        }

        /// <summary>
        /// Reverses the four raw bytes, then lets BitConverter interpret them in the machine's byte
        /// order instead of the reader's float decoding.
        /// </summary>
        public float ReadSingleInv()
        {
            bytesRead += 4;
            byte[] tmp = reader.ReadBytes(4);
            revbytes(tmp, 4, 1);
            return BitConverter.ToSingle(tmp, 0);
        }

        public uint ReadUInt32Inv()
        {
            byte[] b = reader.ReadBytes(4);
            revbytes(b, 4, 1);
            bytesRead += 4;
            return BitConverter.ToUInt32(b, 0);
        }

        public ushort ReadUInt16Inv()
        {
            byte[] b = reader.ReadBytes(2);
            revbytes(b, 2, 1);
            bytesRead += 2;
            return BitConverter.ToUInt16(b, 0);
        }

        public byte ReadByte()
        {
            bytesRead += 1;
            return reader.ReadByte();
        }

        public void ReadArray(byte[] buffer, int start, int len)
        {
            bytesRead += len;
            reader.Read(buffer, start, len);
        }

        /// <summary>
        /// Reads bytes up to the delimiter, which is consumed but not returned, and decodes them as
        /// UTF-8. The string plus its delimiter is padded to an even length: "ab" takes 3 bytes and
        /// one pad byte, "abc" takes 4 bytes and none.
        /// </summary>
        public string ReadString(char delimiter)
        {
            byte c;
            ArrayList al = new ArrayList();

            while ((c = reader.ReadByte()) != delimiter)
                al.Add(c);

            string str = Encoding.ASCII.GetString((byte[])al.ToArray(typeof(byte)));
            string str1 = Encoding.UTF8.GetString((byte[])al.ToArray(typeof(byte)));

            //padd to even length, if needed
            if ((al.Count + 1) % 2 != 0)
            {
                // ReadByte already counts the pad byte, so only the string and delimiter are added
                // below.
                ReadByte();
            }
            bytesRead += al.Count + 1;

            return str1;


        }
        #endregion

    }
}
