/*
 * Reads a file whose top FORM has type LWO3 and turns its chunks into a list of layers, plus tag
 * and material tables. ReadFormChunk walks each form's children in order and recurses into nested
 * forms, so all chunks share the same layer state. LAYR starts a new current layer, and the PNTS,
 * POLS, PTAG, VMAP and VMAD chunks that follow fill that layer. SURF chunks, whether plain or as a
 * form type, go to ReadMaterial, which stores a material under its name.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace Weldatix.Open3D.Storage.LWO.LWO_v3
{
    internal class LWO_V3_Reader : LWO_v2.LWO_V2_Reader
    {
        ILog log = log4net.LogManager.GetLogger("lwo_v3_Reader");

        private List<LayerInfo> layers;

        /// <summary>
        /// Layer that geometry chunks write into; it stays null until the first LAYR, so a geometry
        /// chunk before any LAYR fails.
        /// </summary>
        LayerInfo currentLayer = null;
        /// <summary>
        /// Counts VMAP chunks in the current layer and is reset by each LAYR; it is used only to
        /// warn about a second map.
        /// </summary>
        int uvCountPerLayer = 0;

        public LWO_V3_Reader() : base()
        {
        }
        /// <summary>
        /// Starts with an empty layer list on each call. The first chunk must be a FORM, because
        /// the cast to Form fails otherwise.
        /// </summary>
        public override List<LayerInfo> ReadFile(LWOBinaryReader reader)
        {
            layers = new List<LayerInfo>();
            //read main form
            //get file size
            Form mainChunk = (Form)Chunk.CreateChunk(reader);
            // Size includes the 8-byte header and any pad byte.
            filesize = mainChunk.size;
            //check file format
            if (mainChunk.Type != LWOObjectChunkID.ID_LWO3)
                throw new Exception("Format Unknown");

            //read sub chunks
            ReadFormChunk(mainChunk);

            return layers;
        }

        private void ReadFormChunk(Form mainChunk)
        {
            //read sub chunks
            Chunk subChunk = mainChunk.NextSubChunk();
            while (subChunk != null)
            {

                if (debug)
                    if (subChunk.ID == LWOObjectChunkID.ID_LAYR)
                        log.Debug(ChunkIDToString(subChunk.ID) + " " + subChunk.size);
                    else if (subChunk.ID == LWOObjectChunkID.ID_FORM)
                        log.Debug("\t" + ChunkIDToString(subChunk.ID) + " " + ChunkIDToString(((Form)subChunk).Type) + " " + subChunk.size);
                    else
                        log.Debug("\t" + ChunkIDToString(subChunk.ID) + " " + subChunk.size);


                switch (subChunk.ID)
                {
                    //--------
                    //textures
                    case LWOObjectChunkID.ID_TAGS:
                        // TAGS holds back-to-back zero-terminated, even-padded strings. They are
                        // appended in order, so each tag's index in tagList matches its position
                        // in the chunk.
                        while (subChunk.BytesToread > 0)
                        {
                            string tag = subChunk.ReadString((char)0);
                            tagList.Add(tag);
                        }
                        break;

                    //--------
                    //materials
                    case LWOObjectChunkID.ID_SURF:
                        ReadMaterial(subChunk);
                        break;


                    //========
                    //2+ layers
                    //layer line
                    case LWOObjectChunkID.ID_LAYR:
                        currentLayer = new LayerInfo();
                        layers.Add(currentLayer);
                        uvCountPerLayer = 0;
                        break;
                    //set vertex coords
                    case LWOObjectChunkID.ID_PNTS:
                        currentLayer.vertices = ReadPoints(subChunk);
                        break;

                    //faces
                    case LWOObjectChunkID.ID_POLS:
                        ReadTriPols(subChunk, ref currentLayer.polyCount, ref currentLayer.polyMap, ref currentLayer.polyList);

                        // UVs are expanded to one pair per polygon corner only when a VMAP read
                        // earlier gave a pair for every vertex. polyList holds vertex indices, so
                        // polyList 0, 2, 1 yields textures u0, v0, u2, v2, u1, v1.
                        if (currentLayer.vertexUV != null && (currentLayer.vertexUV.Length / 2 == currentLayer.vertices.Length / 3))
                        {
                            currentLayer.textures = new float[currentLayer.polyList.Length * 2];
                            for (int i = 0; i < currentLayer.polyList.Length; i++)
                            {
                                currentLayer.textures[i * 2] = currentLayer.vertexUV[currentLayer.polyList[i] * 2];
                                currentLayer.textures[i * 2 + 1] = currentLayer.vertexUV[currentLayer.polyList[i] * 2 + 1];
                            }
                        }

                        break;

                    case LWOObjectChunkID.ID_PTAG:
                        int[] matMap = ReadFaceMaterial(subChunk);
                        // A PTAG tags the polygons of the POLS before it; non-FACE tags are not kept.
                        if (matMap != null && facePols)
                            currentLayer.polyToMaterial = matMap;
                        break;

                    //vertex mapping
                    case LWOObjectChunkID.ID_VMAP:
                        if (uvCountPerLayer > 0)
                            log.Warn("More than one uvMap per layer");
                        // Needs PNTS already read in this layer for the vertex count; a later VMAP
                        // replaces vertexUV through the ref.
                        ReadVertexMapping(subChunk, ref currentLayer.vertexUV, currentLayer.vertices.Length / 3);

                        uvCountPerLayer++;
                        break;
                    //Non CM vertex mapping
                    case LWOObjectChunkID.ID_VMAD:
                        // Works on the per-corner textures, so its result depends on POLS, and on
                        // the expansion done there, having happened first.
                        ReadDiscontinousVertexMapping(subChunk, ref currentLayer.textures, currentLayer.polyList, currentLayer.polyCount, currentLayer.polyMap);
                        break;

                    //sub forms
                    case LWOObjectChunkID.ID_FORM:
                        Form f = (Form)subChunk;

                        // A SURF form goes to ReadMaterial; any other form type is walked by this
                        // same method, so the current layer carries across the nesting.
                        switch (f.Type)
                        {
                            //------
                            //textures
                            case LWOObjectChunkID.ID_SURF:
                                ReadMaterial(subChunk);
                                break;

                            default:
                                ReadFormChunk(f);
                                break;
                        }


                        break;
                }

                // IDs with no case are ignored, and this call skips whatever they left unread.
                subChunk = mainChunk.NextSubChunk();
            }
        }
        /// <summary>
        /// The first child supplies the surface name and the source name as two padded strings, and
        /// the remaining children are walked for properties. Only COLR is read: three byte-reversed
        /// floats set both the diffuse and the ambient colour, and BLOK and other IDs are skipped.
        /// The material is then stored under its name, replacing any earlier surface with the same
        /// name.
        /// </summary>
        private void ReadMaterial(Chunk surfaceChunk)
        {
            Chunk subChunk = surfaceChunk.NextSubChunk();
            MaterialStorage material = new MaterialStorage();

            //Name
            string name = subChunk.ReadString((char)0);

            //Source name
            string source = subChunk.ReadString((char)0);

            material.Name = name;

            // The v3 NextSubChunk ignores this flag, so property children also use 4-byte lengths.
            subChunk = surfaceChunk.NextSubChunk(true);

            while (subChunk != null)
            {
                if (debug)
                    log.Debug("\t" + ChunkIDToString(subChunk.ID) + " " + subChunk.size);
                switch (subChunk.ID)
                {
                    case LWOObjectChunkID.ID_COLR:
                        material.DiffuseColor.red = material.AmbientColor.red = subChunk.ReadSingleInv();
                        material.DiffuseColor.green = material.AmbientColor.green = subChunk.ReadSingleInv();
                        material.DiffuseColor.blue = material.AmbientColor.blue = subChunk.ReadSingleInv();
                        break;

                    case LWOObjectChunkID.ID_BLOK:
                        break;
                }
                subChunk = surfaceChunk.NextSubChunk(true);
            }
            //add material
            materialStorageMap[name] = material;
        }
    }
}
