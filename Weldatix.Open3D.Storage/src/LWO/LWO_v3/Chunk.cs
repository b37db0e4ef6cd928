/*
 * Reads chunks in a layout where every chunk, nested or not, has a 4-byte ID and a 4-byte length.
 * CreateChunk reads the ID and returns a Form for FORM chunks, which also reads a form type, or a
 * plain chunk for any other ID. NextSubChunk calls it for each child, so nested forms are
 * recognised while a parent's children are walked.
 */
using System;
using log4net;
using System.Windows.Forms;

namespace Weldatix.Open3D.Storage.LWO.LWO_v3
{
    public class Chunk : LWO_v2.Chunk
    {
        public static new Chunk CreateChunk(LWOBinaryReader reader)
        {
            //first node contain ID and chcklen
            LWOObjectChunkID ID = (LWOObjectChunkID)(int)reader.ReadUInt32();
            if (ID == LWOObjectChunkID.ID_FORM)
                return new Form(reader, ID);
            else
                return new Chunk(reader, ID);
        }

        Chunk curSubChunk = null;

        protected Chunk(LWOBinaryReader reader, LWOObjectChunkID ID)
        {
            this.ID = ID;
            this.reader = reader;

            // The length excludes the 8-byte header; an odd total gets one pad byte.
            size = (int)reader.ReadUInt32() + 8;

            //pad-bytes to make the chunk size an even number

            if (size % 2 != 0)
                size++;

            bytesRead = 8;
        }

        public Chunk NextSubChunk()
        {
            return NextSubChunk(false);
        }
        /// <summary>
        /// Same walk as the base version, but CreateChunk reads every child header, so the subChunk
        /// flag does not change the header size.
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
                    curSubChunk = CreateChunk(reader);
                else
                    curSubChunk = null;
            }
            else
                curSubChunk = null;

            return curSubChunk;
        }
    }



    class Form : Chunk
    {
        LWOObjectChunkID type;
        public LWOObjectChunkID Type { get { return type; } }
        public Form(LWOBinaryReader reader, LWOObjectChunkID ID)
            : base(reader, ID)
        {
            // The form type follows the header, bringing the consumed count to 12.
            type = (LWOObjectChunkID)(int)reader.ReadUInt32();
            bytesRead += 4;
        }
    }
}
