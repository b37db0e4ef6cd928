/*
 * Parses an LWO2 object stream into one LayerInfo per LAYR chunk. After the FORM header, ReadFile
 * walks the top-level chunks and dispatches on each ID. TAGS names and SURF colors go into
 * reader-wide collections, while PNTS, POLS, PTAG, VMAP and VMAD fill the current layer. Chunk
 * order matters: a layer's points must come before its polygons and UV maps, and per-polygon UVs
 * need the triangle list built from POLS. The facePols flag carries the polygon type from a POLS
 * chunk to the PTAG that follows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.LWO;

namespace Weldatix.Open3D.Storage.LWO.LWO_v2
{
    internal class LWO_V2_Reader : ILwoFileReader
    {
        private readonly ILog log = LogManager.GetLogger("lwo_v2_Reader");
        /// <summary>
        /// Accumulates the strings of every TAGS chunk in the file, in the order they are read, and
        /// is never cleared between layers.
        /// </summary>
        protected List<string> tagList = new List<string>();
        /// <summary>
        /// Maps a surface name to its MaterialStorage. A later SURF chunk with the same name
        /// replaces the earlier entry.
        /// </summary>
        protected Hashtable materialStorageMap = new Hashtable();
        protected int filesize;
        private bool needTriangolation = false;
        /// <summary>
        /// Set by each ReadTriPols call, so it always reflects the most recent POLS chunk.
        /// </summary>
        protected bool facePols;
        protected bool debug = false;

        public Hashtable MaterialStorageMap
        {
            get { return materialStorageMap; }
        }

        public List<string> TagList
        {
            get
            {
                return tagList;
            }
        }

        // layer must be returned as a list of Layers
        public virtual List<LayerInfo> ReadFile(LWOBinaryReader reader)
        {
            // Only a FORM header is accepted; any other first chunk throws before any layer is
            // read.
            List<LayerInfo> layers = new List<LayerInfo>();
            // Retrieve the header chunk, either FORM or LWOB or LWO2 chunk. 
            Chunk headerChunk = new Chunk(reader, true);
            if (headerChunk.ID == LWOObjectChunkID.ID_FORM)
            {
                ChunkNode chunkNode = new ChunkNode(headerChunk.ID, false);
                // Steps back four bytes and reads them as the file type ID. The ID's bytes are
                // then kept, reversed, in the node buffer.
                reader.Seek(-4);
                LWOObjectChunkID fileTypeChunkID = (LWOObjectChunkID)reader.ReadUInt32();
                chunkNode.buffer = BitConverter.GetBytes((uint)fileTypeChunkID);
                revbytes(chunkNode.buffer, 4, 1);
                this.filesize = headerChunk.size;
            }
            else
                throw new Exception("Invalid LWO file, no header found.");


            // NextSubChunk returns null once the header's subchunks are exhausted, which ends the
            // loop.
            Chunk nextChunk = headerChunk.NextSubChunk();
            // Stays null until the first LAYR chunk, so every layer-level chunk below requires a
            // LAYR earlier in the file.
            LayerInfo currentLayer = null;
            int numMapsInLayer = 0;
            while (nextChunk != null)
            {
                if (debug)
                    if (nextChunk.ID == LWOObjectChunkID.ID_LAYR)
                        log.Debug(ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);
                    else
                        log.Debug("\t" + ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);

                switch (nextChunk.ID)
                {
                    case LWOObjectChunkID.ID_TAGS:
                        // A TAGS chunk is a run of strings read until none of its bytes remain.
                        while (nextChunk.BytesToread > 0)
                        {
                            string tag = nextChunk.ReadString();
                            tagList.Add(tag);
                        }
                        break;
                    case LWOObjectChunkID.ID_SURF:
                        ReadMaterial(nextChunk);
                        break;
                    case LWOObjectChunkID.ID_LAYR:
                        currentLayer = new LayerInfo();
                        layers.Add(currentLayer);
                        // Reset per layer so the multiple-VMAP warning counts only maps within one
                        // layer.
                        numMapsInLayer = 0;
                        break;
                    case LWOObjectChunkID.ID_PNTS:
                        // A flat array of three floats per vertex, stored with y and z swapped by
                        // ReadPoints.
                        currentLayer.vertices = ReadPoints(nextChunk);
                        break;
                    case LWOObjectChunkID.ID_POLS:
                        ReadTriPols(nextChunk, ref currentLayer.polyCount, ref currentLayer.polyMap, ref currentLayer.polyList);
                        // Per-vertex UVs are copied only when an earlier VMAP produced exactly one
                        // UV pair per vertex. The result holds one pair per triangle corner.
                        // Example: 4 vertices give 12 floats in vertices and 8 in vertexUV (4 ==
                        // 4). A single quad triangulates to 6 indices, so textures gets 12 floats.
                        if (currentLayer.vertexUV != null && currentLayer.vertexUV.Length / 2 == currentLayer.vertices.Length / 3)
                        {
                            currentLayer.textures = new float[currentLayer.polyList.Length * 2];
                            for (int i = 0; i < currentLayer.polyList.Length; i++)
                            {
                                // A corner whose vertex has no UV slot keeps zeros rather than
                                // failing.
                                if (currentLayer.polyList[i] * 2 + 1 >= currentLayer.vertexUV.Length)
                                    continue;
                                currentLayer.textures[i * 2] = currentLayer.vertexUV[currentLayer.polyList[i] * 2];
                                currentLayer.textures[i * 2 + 1] = currentLayer.vertexUV[currentLayer.polyList[i] * 2 + 1];
                            }
                        }
                        break;
                    case LWOObjectChunkID.ID_PTAG:
                        int[] materialFace = ReadFaceMaterial(nextChunk);
                        // A PTAG tags the polygons of the POLS before it; non-FACE tags are not kept.
                        if (materialFace != null && facePols)
                            currentLayer.polyToMaterial = materialFace;
                        break;
                    case LWOObjectChunkID.ID_VMAP:
                        // The map is still read; a second TXUV map writes into the same array, and
                        // its entries overwrite the first map's.
                        if (numMapsInLayer > 0)
                            log.Warn("More than one uvMap per layer");
                        // The vertex count comes from the layer's points, so the PNTS chunk must
                        // have been read first.
                        ReadVertexMapping(nextChunk, ref currentLayer.vertexUV, currentLayer.vertices.Length / 3);
                        numMapsInLayer++;
                        break;
                    case LWOObjectChunkID.ID_VMAD:
                        // Matches UVs to triangle corners using the arrays built from this layer's
                        // POLS chunk, which must therefore come earlier.
                        ReadDiscontinousVertexMapping(nextChunk, ref currentLayer.textures, currentLayer.polyList, currentLayer.polyCount, currentLayer.polyMap);
                        break;
                    default:
                        break;
                }
                nextChunk = headerChunk.NextSubChunk();
            }

            return layers;
        }

        /// <summary>
        /// Reverses the byte order of elcount consecutive elements of elsize bytes each, in place,
        /// starting at index 0. Callers use it to turn the file's big-endian values into the order
        /// BitConverter reads.
        /// </summary>
        protected static void revbytes(byte[] bp, int elsize, int elcount)
        {
            byte tmp;
            int oddsize;

            int upperCount = 0;
            int lowerCount = 0;
            if (elsize == 2)
            {
                /* Unsigned16 or Signed16: exchange byte 1 and byte 0 */
                lowerCount = 1;
                while (elcount-- > 0)
                {
                    tmp = bp[lowerCount];
                    bp[lowerCount] = bp[upperCount];
                    bp[upperCount] = tmp;
                    upperCount += 2;
                    lowerCount += 2;
                }
            }
            else
            { /* exchange outer bytes, inner bytes, and middle byte (if any) */
                while (elcount-- > 0)
                {
                    // For elsize 4 and an element at offset 0, bytes 0 and 3, then 1 and 2, are
                    // swapped. The inner loop leaves upperCount at 2, and adding elsize >> 1 moves
                    // it to 4, the start of the next element.
                    lowerCount = upperCount + elsize - 1;
                    while (upperCount < lowerCount)
                    {
                        tmp = bp[lowerCount];
                        bp[lowerCount] = bp[upperCount];
                        bp[upperCount] = tmp;
                        upperCount++;
                        lowerCount--;
                    }
                    upperCount += elsize >> 1;
                }/* end for each element */
            }/* end else general case  */
        }

        public string ChunkIDToString(LWOObjectChunkID id)
        {
            // Takes the ID's bytes from most to least significant and turns each into a character,
            // giving the four-letter chunk name.
            return ((char)(byte)((uint)id >> 0x18)).ToString() + ((char)(byte)((uint)id >> 0x10)).ToString() + ((char)(byte)((uint)id >> 8)).ToString() + ((char)(byte)id).ToString();
        }

        /// <summary>
        /// Reads a variable-length index. If the first byte is not 0xFF, it and the next byte form
        /// a big-endian 16-bit value; for example, 01 02 gives 258. Otherwise the three following
        /// bytes form a 24-bit value: the array [FF,a,b,c] is reversed to [c,b,a,FF], and zeroing
        /// the top byte gives (a &lt;&lt; 16) + (b &lt;&lt; 8) + c.
        /// </summary>
        private int ReadIndex(Chunk chunk)
        {
            byte[] bytearray = new byte[4];
            chunk.ReadArray(bytearray, 0, 1);
            if (bytearray[0] != 0xff)
            {
                chunk.ReadArray(bytearray, 1, 1);
                revbytes(bytearray, 2, 1);
                ushort numpt = BitConverter.ToUInt16(bytearray, 0);
                return numpt;
            }
            else
            {
                chunk.ReadArray(bytearray, 1, 3);
                revbytes(bytearray, 4, 1);
                bytearray[3] = 0;
                int numpt = BitConverter.ToInt32(bytearray, 0);
                return numpt;
            }
        }

        /// <summary>
        /// A SURF chunk starts with the surface name and a source name. Its subchunks follow, and
        /// only COLR affects the stored material.
        /// </summary>
        private void ReadMaterial(Chunk surfaceChunk)
        {
            MaterialStorage mStorage = new MaterialStorage();
            string mName = surfaceChunk.ReadString();
            string source = surfaceChunk.ReadString();

            mStorage.Name = mName;
            for (Chunk nextChunk = surfaceChunk.NextSubChunk(true); nextChunk != null; nextChunk = surfaceChunk.NextSubChunk(true))
            {
                if (debug)
                    log.Debug("\t" + ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);
                switch (nextChunk.ID)
                {
                    case LWOObjectChunkID.ID_COLR:
                        float t;
                        // Each color component read is written to both the diffuse and the ambient
                        // color.
                        mStorage.DiffuseColor.red = t = nextChunk.ReadSingleInv();
                        mStorage.AmbientColor.red = t;
                        mStorage.DiffuseColor.green = t = nextChunk.ReadSingleInv();
                        mStorage.AmbientColor.green = t;
                        mStorage.DiffuseColor.blue = t = nextChunk.ReadSingleInv();
                        mStorage.AmbientColor.blue = t;
                        break;
                    case LWOObjectChunkID.ID_BLOK:
                        break;
                    default:
                        break;
                }
            }
            materialStorageMap[mName] = mStorage;
        }

        /// <summary>
        /// The vertex count is the chunk's remaining bytes divided by 12. Example: 36 bytes give 9
        /// floats, or 3 vertices. Trailing bytes that do not fill a whole vertex leave zeros at the
        /// end of the array.
        /// </summary>
        protected float[] ReadPoints(Chunk pointChunk)
        {
            int numfloats = pointChunk.BytesToread / 4;
            float[] valarr = new float[numfloats];
            if (debug) log.Debug("  " + (numfloats / 3).ToString() + " Vertices");
            for (int i = 0, pos = 0; i < (numfloats / 3); i++, pos += 3)
            {
                float x = pointChunk.ReadSingleInv();
                float y = pointChunk.ReadSingleInv();
                float z = pointChunk.ReadSingleInv();
                valarr[pos] = x;
                // y and z are swapped as each point is stored, so every consumer of vertices sees
                // x, z, y order from the file.
                valarr[pos + 1] = z;
                valarr[pos + 2] = y;
            }
            return valarr;
        }



        /// <summary>
        /// Fan-triangulates FACE polygons into three outputs. _polyCount holds each polygon's
        /// vertex count, _polyMap holds the offset of each polygon's first triangle in _polyList,
        /// and _polyList holds three vertex indices per triangle.
        /// </summary>
        protected void ReadTriPols(Chunk polsChunk, ref byte[] _polyCount, ref int[] _polyMap, ref int[] _polyList)
        {
            SmartArray<byte> polyCount = new SmartArray<byte>();
            SmartArray<int> polyMap = new SmartArray<int>();
            SmartArray<int> polyList = new SmartArray<int>();
            LWOObjectChunkID faceTag = (LWOObjectChunkID)polsChunk.ReadUInt32Inv();
            // Set before the type check, so a POLS chunk of any other type also stops the next
            // PTAG from being applied.
            facePols = faceTag == LWOObjectChunkID.ID_FACE;
            byte[] numpt = new byte[4];
            // Sized 1024 because the masked vertex count below is at most 0x3FF.
            int[] pointarr_test = new int[0x03FF + 1];
            switch (faceTag)
            {
                case LWOObjectChunkID.ID_FACE:
                    while (polsChunk.bytesRead < polsChunk.size)
                    {
                        // Only the low 10 bits are the vertex count; the upper 6 bits are masked
                        // off.
                        int numpts = polsChunk.ReadUInt16Inv() & 0x03FF;
                        if (numpts > 3)
                        {
                            needTriangolation = true;
                        }


                        polyCount.Add((byte)numpts);
                        // The polygon's triangles will start at the current end of polyList.
                        polyMap.Add(polyList.Count);
                        for (int i = 0; i < numpts; i++)
                        {
                            polsChunk.ReadArray(numpt, 0, 1);
                            // Same variable-length index format as ReadIndex: two bytes, or 0xFF
                            // followed by three bytes.
                            if (numpt[0] != 0xff)
                            {
                                polsChunk.ReadArray(numpt, 1, 1);
                                revbytes(numpt, 2, 1);
                                ushort numpt_real = BitConverter.ToUInt16(numpt, 0);
                                pointarr_test[i] = numpt_real;
                            }
                            else
                            {
                                polsChunk.ReadArray(numpt, 1, 3);
                                revbytes(numpt, 4, 1);
                                numpt[3] = 0;
                                int numpt_real = BitConverter.ToInt32(numpt, 0);
                                pointarr_test[i] = numpt_real;
                            }
                        }

                        // The fan uses vertex 0 with reversed winding. A quad a,b,c,d becomes
                        // (a,c,b) and (a,d,c). A polygon with fewer than three points adds a count
                        // and a map entry but no triangles.
                        for (int i = 1; i < numpts - 1; i++)
                        {
                            polyList.Add(pointarr_test[0]);
                            polyList.Add(pointarr_test[i + 1]);
                            polyList.Add(pointarr_test[i]);
                        }
                    }
                    break;
                default:
                    // A non-FACE POLS keeps a layer's existing arrays. If the layer has none yet,
                    // it gets empty arrays.
                    if (_polyList != null)
                        return;
                    break;
            }
            _polyCount = polyCount.ToArray();
            _polyMap = polyMap.ToArray();
            _polyList = polyList.ToArray();
            if (debug) log.Debug("  Tri count = " + (polyList.Count / 3).ToString());
        }

        /// <summary>
        /// Only SURF-type PTAG chunks are parsed; any other type returns null. Each entry is a
        /// variable-length polygon index followed by a 16-bit tag, and the result lists the tags in
        /// the order of the entries.
        /// </summary>
        protected int[] ReadFaceMaterial(Chunk tagsChunk)
        {
            SmartArray<int> materialFace = null;
            byte[] numpt = new byte[4];

            int faceCount;
            LWOObjectChunkID tagType = (LWOObjectChunkID)tagsChunk.ReadUInt32Inv();
            switch (tagType)
            {
                case LWOObjectChunkID.ID_SURF:
                    materialFace = new SmartArray<int>();
                    while (tagsChunk.bytesRead < tagsChunk.size)
                    {
                        tagsChunk.ReadArray(numpt, 0, 1);
                        if (numpt[0] != 0xff)
                        {
                            tagsChunk.ReadArray(numpt, 1, 1);
                            revbytes(numpt, 2, 1);
                            faceCount = BitConverter.ToUInt16(numpt, 0);
                        }
                        else
                        {
                            tagsChunk.ReadArray(numpt, 1, 3);
                            revbytes(numpt, 4, 1);
                            numpt[3] = 0;
                            faceCount = BitConverter.ToInt32(numpt, 0);
                        }

                        int surfaceTag = (int)tagsChunk.ReadUInt16Inv();

                        materialFace.Add(surfaceTag);
                        tagsChunk.FillSubChunk();
                    }
                    break;
            }
            if (materialFace == null)
                return null;
            else
                return materialFace.ToArray();
        }

        /// <summary>
        /// Only TXUV maps are read, as a variable-length vertex index followed by u and v per
        /// entry. The array is created with two floats per vertex if the layer has none yet.
        /// </summary>
        protected void ReadVertexMapping(Chunk uvChunk, ref float[] vertexUV, int vertexCount)
        {
            LWOObjectChunkID uvType = (LWOObjectChunkID)uvChunk.ReadUInt32Inv();
            switch (uvType)
            {
                case LWOObjectChunkID.ID_TXUV:
                    if (vertexUV == null)
                        vertexUV = new float[vertexCount * 2];
                    int dimension = uvChunk.ReadUInt16Inv();
                    // The array has already been created; this check only stops the entries from
                    // being read.
                    if (dimension != 2)
                    {
                        log.Error("UV dimension different than 2");
                        break;
                    }
                    string name = uvChunk.ReadString();
                    while (uvChunk.bytesRead < uvChunk.size)
                    {
                        int vertexIndex = ReadIndex(uvChunk);
                        float u = uvChunk.ReadSingleInv();
                        float v = uvChunk.ReadSingleInv();
                        // Indices beyond the layer's vertex count are skipped rather than growing
                        // the array.
                        if (vertexIndex * 2 + 1 >= vertexUV.Length)
                            continue;
                        vertexUV[vertexIndex * 2] = u;
                        // v is stored negated, and the same negation is used for per-polygon UVs
                        // below.
                        vertexUV[vertexIndex * 2 + 1] = -v;
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Only logs the IDs and sizes of the subchunks. The logging is not gated by the debug
        /// flag.
        /// </summary>
        private void ReadTextureMappint(Chunk tmapChunk)
        {
            for (Chunk nextChunk = tmapChunk.NextSubChunk(true); nextChunk != null; nextChunk = tmapChunk.NextSubChunk(true))
            {

                log.Debug("\t\t\t" + ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);
                switch (nextChunk.ID)
                {
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Per-polygon UVs override the per-vertex ones on the corners of one polygon's triangles.
        /// Each entry gives a vertex index, a polygon index, u and v. The polygon's triangles start
        /// at polyMap[faceIndex] and span (count - 2) * 3 corners.
        /// </summary>
        protected void ReadDiscontinousVertexMapping(Chunk uvChunk, ref float[] textures, int[] triList, byte[] polyCount, int[] polyMap)
        {

            LWOObjectChunkID mapType = (LWOObjectChunkID)uvChunk.ReadUInt32Inv();
            switch (mapType)
            {
                case LWOObjectChunkID.ID_TXUV:
                    int dimension = uvChunk.ReadUInt16Inv();
                    if (dimension != 2)
                    {
                        log.Error("UV dimension different than 2");
                        break;
                    }
                    // Created here only when the POLS step did not already build per-corner UVs.
                    // In that case every corner without a VMAD entry stays zero.
                    if (textures == null)
                        textures = new float[triList.Length * 2];
                    string name = uvChunk.ReadString();
                    while (uvChunk.bytesRead < uvChunk.size)
                    {
                        int vertexIndex = ReadIndex(uvChunk);
                        int faceIndex = ReadIndex(uvChunk);
                        float u = uvChunk.ReadSingleInv();
                        float v = uvChunk.ReadSingleInv();

                        if (faceIndex >= polyMap.Length || faceIndex >= polyCount.Length)
                            continue;
                        int ind = polyMap[faceIndex];
                        // For the quad a,b,c,d at offset 0, cnt is 6 and the corners are
                        // a,c,b,a,d,c. An entry for a sets two corners, and an entry for d sets
                        // one. A polygon with fewer than three points gives cnt at most 0, so
                        // nothing is set.
                        int cnt = (polyCount[faceIndex] - 2) * 3;
                        int tri = -1;
                        // Every matching corner is written, not just the first, and the loop also
                        // stops at the end of triList or textures.
                        for (int i = 0; i < cnt && ind + i < triList.Length && (ind + i) * 2 + 1 < textures.Length; i++)
                            if (triList[ind + i] == vertexIndex)
                            {
                                tri = ind + i;
                                textures[tri * 2] = u;
                                textures[tri * 2 + 1] = -v;
                            }
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Walks a surface block for logging only and changes no reader state. The first subchunk
        /// is the header, holding a name and subchunks of its own; the block's remaining subchunks
        /// follow it.
        /// </summary>
        private void ReadBlock(Chunk blockChunk)
        {

            Chunk header = blockChunk.NextSubChunk(true);
            if (debug) log.Debug("\t\t" + ChunkIDToString(header.ID) + " " + header.size);

            string name = header.ReadString();

            Chunk nextChunk = header.NextSubChunk(true);
            while (nextChunk != null)
            {
                if (debug) log.Debug("\t\t\t" + ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);
                nextChunk = header.NextSubChunk(true);
            }
            for (nextChunk = blockChunk.NextSubChunk(true); nextChunk != null; nextChunk = blockChunk.NextSubChunk(true))
            {
                if (debug) log.Debug("\t\t" + ChunkIDToString(nextChunk.ID) + " " + nextChunk.size);

                switch (nextChunk.ID)
                {
                    case LWOObjectChunkID.ID_TMAP:
                        ReadTextureMappint(nextChunk);
                        break;
                    case LWOObjectChunkID.ID_PROJ:
                        // Modes 0 to 5 are logged by name; any other value is ignored.
                        int proj = nextChunk.ReadUInt16Inv();
                        switch (proj)
                        {
                            case 0:
                                log.Debug("\t\t\t  Projection Mode = Planar");
                                break;
                            case 1:
                                log.Debug("\t\t\t  Projection Mode = Cylindrical");
                                break;
                            case 2:
                                log.Debug("\t\t\t  Projection Mode = Spherical");
                                break;
                            case 3:
                                log.Debug("\t\t\t  Projection Mode = Cubic");
                                break;
                            case 4:
                                log.Debug("\t\t\t  Projection Mode = Front Projection");
                                break;
                            case 5:
                                log.Debug("\t\t\t  Projection Mode = UV");
                                break;
                        }
                        break;
                    case LWOObjectChunkID.ID_VMAP:
                        log.Debug("\t\t\t  " + nextChunk.ReadString());
                        break;
                    default:
                        break;

                }

            }
        }
    }
}
