/*
 * Turns Rhino meshes into Open3D layered meshes, one output layer per Rhino layer, assembled by
 * CreateLayerFromRhinoLayer. CreateMeshFromDoc and AddLayersFromDoc walk the document's layers and
 * call it for each. Meshes and objectAttributes are parallel arrays matched by index, and a mesh
 * belongs to a layer when its attribute's LayerIndex equals the layer's index. GetArrayFacesCount
 * sizes the arrays, GetLayerFaces fills them with scaled coordinates and triangle indices, and
 * per-corner texture pairs are then built from the face list. An output layer whose name matches
 * one already present is appended to it through Merge.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.DocObjects.Tables;

namespace Weldatix.SynolinForRhino.RhinoToO3dExporter
{
   
    public class ObjectFactory
    {
        /// <summary>
        /// Multiplier applied to every exported vertex coordinate in GetLayerFaces; the default of
        /// 1 leaves model units unchanged.
        /// </summary>
        public float Scale { get { return scale; } set { scale = value; } }
        float scale = 1;

        /// <summary>
        /// When false, GetLayerFaces never allocates a texture array, so layers are built without
        /// texture coordinates.
        /// </summary>
        public bool ExportUV {get;set;} =true;

        

        public ObjectFactory() { }

       

       

        

        /// <summary>
        /// Copies only the ambient and diffuse colours, mapping each 0-255 channel to 0-1, e.g. 255
        /// gives 1.0 and 51 gives 0.2.
        /// </summary>
        Open3D.Storage.MaterialStorage createMaterialFromRhino(Material m)
        {
            Open3D.Storage.MaterialStorage material = new Open3D.Storage.MaterialStorage();

            material.AmbientColor.blue = (float)m.AmbientColor.B / 255.0f;
            material.AmbientColor.green = (float)m.AmbientColor.G / 255.0f;
            material.AmbientColor.red = (float)m.AmbientColor.R / 255.0f;

            material.DiffuseColor.blue = (float)m.DiffuseColor.B / 255.0f;
            material.DiffuseColor.green = (float)m.DiffuseColor.G / 255.0f;
            material.DiffuseColor.red = (float)m.DiffuseColor.R / 255.0f;

            return material;
        }
        /// <summary>
        /// Sums only over meshes on the given layer: vertices as they are, and faces as triangles
        /// with each quad counted twice. texturePerVertex is the largest whole ratio of texture
        /// coordinates to vertices, so 8 coordinates on 8 vertices give 1, while fewer coordinates
        /// than vertices give 0.
        /// </summary>
        private void GetArrayFacesCount(Mesh[] meshes, ObjectAttributes[] objectAttributes, int _layerIndex,
            out int facesCount, out int vertexCount, out int texturePerVertex)
        {
           
            vertexCount = 0;
            facesCount = 0;
            texturePerVertex = 0;

            for (int i = 0; i < meshes.Length; i++)
            {
                Mesh mesh = meshes[i];
                var objectAttribute = objectAttributes[i];

                if (objectAttribute.LayerIndex != _layerIndex)
                {
                    continue;
                }

                vertexCount += mesh.Vertices.Count;
                facesCount += mesh.Faces.TriangleCount + (mesh.Faces.QuadCount * 2);
                if (mesh.TextureCoordinates != null && mesh.TextureCoordinates.Count > 0)
                    texturePerVertex = Math.Max(texturePerVertex, mesh.TextureCoordinates.Count / mesh.Vertices.Count);

            }

            
        }

        /// <summary>
        /// Fills flat arrays for one layer: vertex holds x,y,z triples, faces holds three vertex
        /// indices per triangle, and uv holds texture pairs. Each mesh is appended after the
        /// previous ones, so its face indices are shifted by startVertex. If the document reports
        /// no objects on the layer, all outputs stay null; if the layer has no vertices, vertex and
        /// faces are empty arrays.
        /// </summary>
        private void GetLayerFaces(ref RhinoDoc doc, Mesh[] meshes, ObjectAttributes[] objectAttributes, Layer lr, out int[] faces, out float[] vertex, out float[] uv)
        {
            faces = null;
            vertex = null;
            uv = null;

            int vertexCount=0, facesCount=0, texturePerVertex=0;
            

            Rhino.DocObjects.RhinoObject[] objs = doc.Objects.FindByLayer(lr);

            if (objs == null)
                return;

            // Counting uses the same layer filter as the fill loop below, which keeps every write
            // position inside the arrays allocated here.
            GetArrayFacesCount(meshes, objectAttributes,lr.Index, out facesCount, out vertexCount, out texturePerVertex);


            faces = new int[facesCount * 3];
            vertex = new float[vertexCount * 3];
            if (ExportUV && texturePerVertex > 0)
                uv = new float[vertexCount * 2 * texturePerVertex];
            
            if(vertex.Length==0)
                return;

            WriteLog.Write("texturePerVertex: "+ texturePerVertex);
            int startVertex = 0;
            int startFace = 0;
            int startUV = 0;



            for (int indexMesh = 0; indexMesh < meshes.Length; indexMesh++)
            {
                Mesh m = meshes[indexMesh];
                ObjectAttributes attributes = objectAttributes[indexMesh];
                if (attributes.LayerIndex != lr.Index)
                    continue;

                // ToFloatArray yields x,y,z per vertex. Each coordinate is multiplied by scale, so
                // with Scale 0.001 a value of 2500 becomes 2.5.
                float[] vert = m.Vertices.ToFloatArray();
                for (int i = 0; i < m.Vertices.Count; i++)
                {
                    vertex[(startVertex * 3) + (i * 3) + 0] = vert[(i * 3) + 0]*scale;
                    vertex[(startVertex * 3) + (i * 3) + 1] = vert[(i * 3) + 1]*scale;
                    vertex[(startVertex * 3) + (i * 3) + 2] = vert[(i * 3) + 2]*scale;
                }

                // Counts triangles written for this mesh and restarts for each mesh, while
                // startFace carries the offset of earlier meshes.
                int IndexFace = 0;
                foreach (MeshFace mf in m.Faces)
                {
                    if (mf.IsTriangle)
                    {
                        faces[(startFace * 3) + IndexFace * 3 + 0] = startVertex + mf[0];
                        faces[(startFace * 3) + IndexFace * 3 + 1] = startVertex + mf[1];
                        faces[(startFace * 3) + IndexFace * 3 + 2] = startVertex + mf[2];
                        IndexFace++;
                    }
                    else if (mf.IsQuad)
                    {
                        // A quad a,b,c,d is split along the a-c diagonal into triangles a,b,c and
                        // a,c,d, matching the two faces per quad reserved when sizing.
                        faces[(startFace * 3) + IndexFace * 3 + 0] = startVertex + mf[0];
                        faces[(startFace * 3) + IndexFace * 3 + 1] = startVertex + mf[1];
                        faces[(startFace * 3) + IndexFace * 3 + 2] = startVertex + mf[2];
                        IndexFace++;
                        faces[(startFace * 3) + IndexFace * 3 + 0] = startVertex + mf[0];
                        faces[(startFace * 3) + IndexFace * 3 + 1] = startVertex + mf[2];
                        faces[(startFace * 3) + IndexFace * 3 + 2] = startVertex + mf[3];
                        IndexFace++;
                    }
                }
                try
                {

                    // U is copied and V is negated. If writing throws, uv becomes null, so later
                    // meshes skip the copy and the caller receives no texture data for the layer.
                    if (uv != null)
                        for (int i = 0; i < m.TextureCoordinates.Count; i++)
                        {
                            uv[startUV * 2 * texturePerVertex + (2 * i + 0)] = m.TextureCoordinates[i].X;
                            uv[startUV * 2 * texturePerVertex + (2 * i + 1)] = -m.TextureCoordinates[i].Y;
                        }
                }
                    catch (Exception e)
                    {
                        uv = null;
                        WriteLog.Write(e.ToString());
                    }


                // Advance the offsets by this mesh's totals so the next mesh on the layer writes
                // after it; meshes on other layers never advance them.
                startVertex += m.Vertices.Count;
                startFace += m.Faces.TriangleCount + (m.Faces.QuadCount * 2);
                startUV += m.Vertices.Count* texturePerVertex;
            }
        }
        /// <summary>
        /// Expands per-vertex UV pairs into per-corner pairs that follow the face list, reading uv
        /// as two floats per vertex. A face 0,2,3 takes the pairs of vertices 0, 2 and 3 in that
        /// order, giving f.Length * 2 floats.
        /// </summary>
        private float[] ConvertUV2triangleOriented(float[] uv, int[] f)
        {
            float[] uvTringleOriented = new float[f.Length * 2];
            for(int iface=0; iface<f.Length; iface++)
            {
                uvTringleOriented[iface * 2] = uv[f[iface] * 2];
                uvTringleOriented[iface * 2 + 1] = uv[f[iface] * 2+1];
            }
            return uvTringleOriented;
        }

        /// <summary>
        /// Names the layer by the Rhino layer's full path and its material by the short name.
        /// Returns null when the layer yields no vertices, which both callers treat as a layer to
        /// skip. When uv exists, it is converted to per-corner form and TxtPerVertex is set to 2
        /// before the vertex cleanup calls run.
        /// </summary>
        Open3D.Storage.ObjectLayer CreateLayerFromRhinoLayer(Rhino.DocObjects.Layer rl, RhinoDoc doc, Mesh[] meshes, ObjectAttributes[] objectAttributes)
        {
            Open3D.Storage.ObjectLayer layer = new Open3D.Storage.ObjectLayer();

            layer.Name = rl.FullPath;
            layer.Material = new Open3D.Storage.MaterialStorage();
            layer.Material.Name = rl.Name;

            
            float[] vertex;
            int[] faces;
            float[] uv;
            DateTime timeStart = DateTime.Now;
            
            
            
            GetLayerFaces(ref doc, meshes, objectAttributes, rl, out faces, out vertex, out uv);
            WriteLog.Write("Get triangles time: " + (DateTime.Now - timeStart).ToString());
            



            if (vertex == null || vertex.Length == 0)
                return null;
            
            

            layer.Vertices = vertex;
            layer.Faces = faces;
            if (uv == null)
            {
                WriteLog.Write("uv null");
            }

            else
            {
                WriteLog.Write("settin uv: "+ uv.Length);
                uv = ConvertUV2triangleOriented(uv, faces);
                WriteLog.Write("settin uv: " + uv.Length);
                layer.Textures = uv;
                layer.TxtPerVertex = 2;
            }

            timeStart = DateTime.Now;
            Rhino.RhinoApp.Write("Cleaning layer: " + layer.Name);
            
            layer.JoinDuplicateVertices2();
                  
            layer.RemoveUselessVertex();
            Rhino.RhinoApp.WriteLine("(" + ((int)Math.Round((DateTime.Now - timeStart).TotalSeconds)).ToString() + "s)");
            WriteLog.Write("Remove duplicate from layer: " + layer.Name+" time: "+ (DateTime.Now - timeStart).ToString());
            return layer;

        }

        /// <summary>
        /// Orders by X, then Y, then Z, returning 1, -1 or 0. Comparing (1,5,0) with (1,2,9), the X
        /// values tie and the larger Y gives 1.
        /// </summary>
        private static int compareVertex(Vertex a, Vertex b)
        {
            if (a.X > b.X)
                return 1;
            else if (a.X < b.X)
                return -1;
            else
            {
                if (a.Y > b.Y)
                    return 1;
                else if (a.Y < b.Y)
                    return -1;
                else
                {
                    if (a.Z > b.Z)
                        return 1;
                    else if (a.Z < b.Z)
                        return -1;
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// IComparer form of the same X-then-Y-then-Z order as compareVertex, for sorting APIs.
        /// </summary>
        class VertexCompare : IComparer<Vertex>
        {
            public int Compare(Vertex a, Vertex b)
            {
                if (a.X > b.X)
                    return 1;
                else if (a.X < b.X)
                    return -1;
                else
                {
                    if (a.Y > b.Y)
                        return 1;
                    else if (a.Y < b.Y)
                        return -1;
                    else
                    {
                        if (a.Z > b.Z)
                            return 1;
                        else if (a.Z < b.Z)
                            return -1;
                        else
                            return 0;

                    }
                }
            }
            

        }
        /// <summary>
        /// Point whose coordinates are rounded when assigned, so values that agree to
        /// ScalePrecision decimals are stored identically.
        /// </summary>
        class Vertex
        {
            float x;
            float y;
            float z;
            public int ScalePrecision { get { return scalePrecision; } set { scalePrecision = value; } }
            /// <summary>
            /// Decimal places kept by the X, Y and Z setters. Changing it does not re-round values
            /// already stored.
            /// </summary>
            int scalePrecision=6;

            /// <summary>
            /// Rounding goes through decimal, e.g. 1.23456789 becomes 1.234568 with the default 6.
            /// Casting NaN, infinity or a value beyond decimal range to decimal throws
            /// OverflowException.
            /// </summary>
            public float X { get { return x; } set { x = (float)Math.Round((decimal)value, scalePrecision); } }
            public float Y { get { return y; } set { y = (float)Math.Round((decimal)value, scalePrecision); } }
            public float Z { get { return z; } set { z = (float)Math.Round((decimal)value, scalePrecision); } }

        }


        /// <summary>
        /// Builds a new mesh from every layer in doc. A layer producing no faces is skipped, and
        /// one whose full path matches an earlier output layer is merged into it.
        /// </summary>
        public Open3D.Storage.ObjectMesh CreateMeshFromDoc(RhinoDoc doc, Mesh[] meshes, ObjectAttributes[] objectAttributes)
        {
            
            Open3D.Storage.ObjectMesh meshResult = new Open3D.Storage.ObjectMesh();
            
            foreach (Rhino.DocObjects.Layer lr in doc.Layers)
            {
                Open3D.Storage.ObjectLayer nl = CreateLayerFromRhinoLayer(lr, doc, meshes, objectAttributes);
                if (nl != null && nl.NumFaces > 0)
                {
                    Open3D.Storage.ObjectLayer findedLayer = null;
                    foreach (Open3D.Storage.ObjectLayer l in meshResult.Layers)
                        if (l.Name == nl.Name)
                        {
                            findedLayer = l;
                            break;
                        }
                    if (findedLayer != null)
                    {
                        Rhino.RhinoApp.WriteLine("Adding geometry to layer: " + nl.Name);
                        Merge(findedLayer, nl);
                    }
                    else
                    {
                        Rhino.RhinoApp.WriteLine("Add new layer: " + nl.Name);
                        meshResult.Layers.Add(nl);
                    }
                }


            }
  


            return meshResult;
        }
        /// <summary>
        /// Same layer walk as CreateMeshFromDoc, but targets the layers of an existing mesh, so
        /// repeated calls accumulate geometry in dstMesh.
        /// </summary>
        public void AddLayersFromDoc(Open3D.Storage.ObjectMesh dstMesh, RhinoDoc doc, Mesh[] meshes, ObjectAttributes[] objectAttributes)
        {

           

            foreach (Rhino.DocObjects.Layer lr in doc.Layers)
            {
                Open3D.Storage.ObjectLayer nl = CreateLayerFromRhinoLayer(lr, doc, meshes, objectAttributes);
                if (nl != null && nl.NumFaces>0)
                {
                    Open3D.Storage.ObjectLayer findedLayer = null;
                    foreach(Open3D.Storage.ObjectLayer l in dstMesh.Layers)
                        if(l.Name == nl.Name)
                        {
                            findedLayer = l;
                            break;
                        }
                    if (findedLayer != null)
                    {
                        Rhino.RhinoApp.WriteLine("Adding geometry to layer: " + nl.Name);
                        Merge(findedLayer, nl);
                    }
                    else
                    {
                        Rhino.RhinoApp.WriteLine("Add new layer: " + nl.Name);
                        dstMesh.Layers.Add(nl);
                    }
                }
                    

            }
        }

        /// <summary>
        /// Appends newLayer's geometry to dst in place by building concatenated arrays. Face
        /// indices from newLayer are shifted by dst's vertex count: with 4 vertices (12 floats)
        /// already in dst, a new index 0 becomes 4.
        /// </summary>
        private void Merge(Open3D.Storage.ObjectLayer dst, Open3D.Storage.ObjectLayer newLayer)
        {
            float[] newVertex;
            int[] newFaces;
            float[] newTextures=null;

            newVertex = new float[dst.Vertices.Length + newLayer.Vertices.Length];
            dst.Vertices.CopyTo(newVertex, 0);
            newLayer.Vertices.CopyTo(newVertex, dst.Vertices.Length);

            newFaces = new int[dst.Faces.Length + newLayer.Faces.Length];
            dst.Faces.CopyTo(newFaces, 0);
            int posFaces= dst.Faces.Length;
            int iVertexOffset = dst.Vertices.Length / 3;
            for (int i = 0; i < newLayer.Faces.Length; i++)
                newFaces[posFaces+ i] = (int)(newLayer.Faces[i] + iVertexOffset);

            // Textures are concatenated only when both layers have them; otherwise dst ends with
            // no textures at all.
            if(dst.Textures!= null && dst.Textures.Length>0 && newLayer.Textures != null && newLayer.Textures.Length > 0)
            {
                newTextures = new float[dst.Textures.Length + newLayer.Textures.Length];
                dst.Textures.CopyTo(newTextures, 0);
                newLayer.Textures.CopyTo(newTextures, dst.Textures.Length);
            }
            else
            {
                newTextures = null;
            }


            dst.Vertices = newVertex;
            dst.Faces = newFaces;
            dst.Textures = newTextures;

        }
    }
}
