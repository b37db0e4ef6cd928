/*
 * Converts a Rhino document's layers into Open3D storage meshes. For each layer it gathers render
 * meshes, either from the layer's objects or from a mesh array the caller supplies, filtered by
 * layer index. It flattens them into one vertex array, one triangle index array and, when present,
 * texture coordinates. Each layer is built in two passes over the same meshes: a count that sizes
 * the arrays, then a fill that uses running offsets so indices point into the concatenated data.
 * Texture coordinates are expanded to one pair per triangle corner before equal positions are
 * collapsed in the index array, and layers sharing a name are merged into the first one added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rhino = RMA.Rhino;
using OpenNURBS = RMA.OpenNURBS;

namespace Weldatix.Export
{
    public class ObjectFactory
    {
        /// <summary>
        /// Factor applied to every vertex coordinate written by getLayerFaces. It is read during
        /// the fill, so it must be set before createMeshFromDoc is called; the default of 1 leaves
        /// Rhino units unchanged.
        /// </summary>
        public float Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }
        private float scale = 1.0f;
        /// <summary>
        /// Copies only the ambient and diffuse colours of a Rhino material, converting each 0–255
        /// channel to the 0–1 range, e.g. 255 becomes 1.0 and 128 becomes about 0.502. The
        /// interface is cast to IOnMaterial to reach the colour fields.
        /// </summary>
        private Open3D.Storage.MaterialStorage createMaterialFromRhino(Rhino.IRhinoMaterial m)
        {
            Weldatix.Open3D.Storage.MaterialStorage msObj = new Weldatix.Open3D.Storage.MaterialStorage();
            msObj.AmbientColor.blue = (float)(((OpenNURBS.IOnMaterial)m).m_ambient.Blue()) / 255.0f;
            msObj.AmbientColor.green = (float)(((OpenNURBS.IOnMaterial)m).m_ambient.Green()) / 255.0f;
            msObj.AmbientColor.red = (float)(((OpenNURBS.IOnMaterial)m).m_ambient.Red()) / 255.0f;
            msObj.DiffuseColor.blue = (float)(((OpenNURBS.IOnMaterial)m).m_diffuse.Blue()) / 255.0f;
            msObj.DiffuseColor.green = (float)(((OpenNURBS.IOnMaterial)m).m_diffuse.Green()) / 255.0f;
            msObj.DiffuseColor.red = (float)(((OpenNURBS.IOnMaterial)m).m_diffuse.Red()) / 255.0f;
            return msObj;
        }

        /// <summary>
        /// Returns the render mesh parameters of the first object found, scanning layers in the
        /// layer table's sorted order; the inner loop returns on its first iteration. Returns null
        /// when no layer holds any object.
        /// </summary>
        public OpenNURBS.OnMeshParameters getParametrs(ref Rhino.MRhinoDoc doc)
        {
            Rhino.IRhinoLayer[] rhinoLayer = null;
            var meshParameters = new OpenNURBS.OnMeshParameters();
            doc.m_layer_table.GetSortedList(out rhinoLayer);
            foreach (Rhino.IRhinoLayer ilrl in rhinoLayer)
            {
                Rhino.MRhinoLayer rl = (Rhino.MRhinoLayer)ilrl;
                Rhino.MRhinoObject[] objArray = null;
                doc.LookupObject((Rhino.IRhinoLayer)rl, ref objArray);
                // A layer with no objects leaves objArray null and is skipped.
                if (objArray == null)
                    continue;

                foreach (Rhino.MRhinoObject obj in objArray)
                {
                    obj.GetRenderMeshParameters(ref meshParameters);
                    return meshParameters;
                }
            }
            return null;
        }

        /// <summary>
        /// Totals vertices and triangles across every mesh of the object's Brep form, counting a
        /// quad as two triangles, so 3 triangles and 2 quads give 7. Both outputs stay 0 when the
        /// object has no geometry or no Brep form, and createLayerFromObject reads zero vertices as
        /// nothing to export.
        /// </summary>
        private void getFacesCount(Rhino.MRhinoObject mObj, out int facesCount, out int vertexCount)
        {
            vertexCount = 0;
            facesCount = 0;
            OpenNURBS.IOnGeometry corrGeo = mObj.Geometry();
            if (corrGeo == null)
                return;

            OpenNURBS.OnBrep loBrep = corrGeo.BrepForm();
            if (loBrep == null)
                return;

            OpenNURBS.IOnMesh[] loMeshes = null;
            loBrep.GetMesh(OpenNURBS.IOn.mesh_type.any_mesh, ref loMeshes);

            foreach (OpenNURBS.IOnMesh iom in loMeshes)
            {
                OpenNURBS.OnMesh om = (OpenNURBS.OnMesh)iom;
                vertexCount += om.m_V.Count();
                facesCount += om.TriangleCount() + 2 * om.QuadCount();
            }
        }

        /// <summary>
        /// First pass for the object-based layer path. It requests render meshes for the objects
        /// and sums vertex and triangle counts by the same rule the fill loop writes by, so the
        /// arrays getLayerFaces allocates match what it writes. texturePerVertex is the largest
        /// integer ratio of texture coordinates to vertices over textured meshes, e.g. 120
        /// coordinates on 120 vertices give 1; it stays 0 when no mesh is textured.
        /// </summary>
        private void getArrayFacesCount(Rhino.MRhinoObject[] mObj, out int facesCount, out int vertexCount, out int texturePerVertex)
        {
            vertexCount = 0;
            facesCount = 0;
            texturePerVertex = 0;
            Rhino.ArrayMRhinoObjRef objRef = new Rhino.ArrayMRhinoObjRef();

            Rhino.RhUtil.RhinoGetRenderMeshes(mObj, ref objRef, true);
            for (int i = 0; i < objRef.m_count; i++)
            {
                OpenNURBS.OnMesh om = (OpenNURBS.OnMesh)objRef[i].Mesh();
                WriteLog.Write(String.Format("Vertex count: {0} face count: {1} t count: {2} tc count: {3}, ms count: {4}", om.m_V.Count(),
                    om.TriangleCount() + 2 * om.QuadCount(), om.m_T.Count(), om.m_TC.Count(), om.m_S.Count()));
                WriteLog.Write(String.Format("Tri count: {0} quad count: {1}", om.TriangleCount(), om.QuadCount()));

                vertexCount += om.m_V.Count();
                facesCount += om.TriangleCount() + 2 * om.QuadCount();

                if (om.HasTextureCoordinates())
                {
                    // Integer division, so a mesh with fewer texture coordinates than vertices
                    // contributes 0.
                    texturePerVertex = Math.Max(texturePerVertex, om.m_T.Count() / om.m_V.Count());
                }
            }
        }

        /// <summary>
        /// Same counting as the object overload, but over the supplied mesh array, keeping only
        /// meshes whose attributes carry the given layer index. This filter must match the one in
        /// the mesh-based getLayerFaces fill loop, or the allocated arrays will not fit the data
        /// written there.
        /// </summary>
        private void getArrayFacesCount(Rhino.ArrayMRhinoObjectMesh meshes, int layerIndex, out int facesCount, out int vertexCount, out int texturePerVertex)
        {
            vertexCount = 0;
            facesCount = 0;
            texturePerVertex = 0;


            foreach (Rhino.MRhinoObjectMesh objRef in meshes)
            {
                if (objRef.m_mesh_attributes.m_layer_index == layerIndex)
                {
                    OpenNURBS.OnMesh om = objRef.GetMesh();
                    WriteLog.Write(String.Format("Vertex count: {0} face count: {1} t count: {2} tc count: {3}, ms count: {4}", om.m_V.Count(),
                        om.TriangleCount() + 2 * om.QuadCount(), om.m_T.Count(), om.m_TC.Count(), om.m_S.Count()));
                    WriteLog.Write(String.Format("Tri count: {0} quad count: {1}", om.TriangleCount(), om.QuadCount()));
                    

                    vertexCount += om.m_V.Count();
                    facesCount += om.TriangleCount() + 2 * om.QuadCount();

                    if (om.HasTextureCoordinates())
                    {
                        texturePerVertex = Math.Max(texturePerVertex, om.m_T.Count() / om.m_V.Count());
                    }

                }
            }
        }

        /// <summary>
        /// Builds flat arrays for one layer from its objects' render meshes. vertex holds x,y,z
        /// triples multiplied by Scale, faces holds three vertex indices per triangle, and uv holds
        /// u,v pairs when any mesh is textured. All three outputs stay null when the layer has no
        /// objects.
        /// </summary>
        private void getLayerFaces(ref Rhino.MRhinoDoc doc, Rhino.MRhinoLayer lr, out int[] faces, out float[] vertex, out float[] uv)
        {
            faces = null;
            vertex = null;
            uv = null;

            int vertexCount = 0;
            int facesCount = 0;
            int texturePerVertex = 0;

            Rhino.MRhinoObject[] objRef = null;
            doc.LookupObject(lr, ref objRef);
            if (objRef == null)
                return;

            // Render meshes are fetched here for counting and again below for filling. Both calls
            // must yield the same meshes in the same order, since the sizes computed here bound
            // every write in the loop.
            getArrayFacesCount(objRef, out facesCount, out vertexCount, out texturePerVertex);

            faces = new int[facesCount * 3];
            vertex = new float[vertexCount * 3];

            // uv stays null when no mesh is textured, and createLayerFromRhinoLayer treats a null
            // uv as an untextured layer.
            if (texturePerVertex > 0)
                uv = new float[vertexCount * 2 * texturePerVertex];

            WriteLog.Write("texturePerVertex: " + texturePerVertex);

            Rhino.ArrayMRhinoObjRef arrayObjRef = new Rhino.ArrayMRhinoObjRef();
            Rhino.RhUtil.RhinoGetRenderMeshes(objRef, ref arrayObjRef, true);

            // Running totals of vertices, triangles and uv entries written by earlier meshes; each
            // mesh writes after them, so its data lands directly behind the previous mesh's.
            int vertexOffset = 0;
            int facesOffset = 0;
            int uvOffset = 0;

            for (int n = 0; n < arrayObjRef.m_count; n++)
            {
                OpenNURBS.OnMesh om = (OpenNURBS.OnMesh)arrayObjRef[n].Mesh();

                for (int index = 0; index < om.m_V.Count(); index++)
                {
                    float x = om.m_V.get_X(index);
                    float y = om.m_V.get_Y(index);
                    float z = om.m_V.get_Z(index);
                    // The write position is offset by the vertices of earlier meshes; with a first
                    // mesh of 4 vertices, vertex 0 of the second mesh goes to floats 12 to 14.
                    vertex[vertexOffset * 3 + index * 3] = x * scale;
                    vertex[vertexOffset * 3 + index * 3 + 1] = y * scale;
                    vertex[vertexOffset * 3 + index * 3 + 2] = z * scale;
                }

                // Counts the triangles this mesh has emitted so far, including both triangles made
                // from each quad.
                int index2 = 0;
                foreach (OpenNURBS.OnMeshFace face in om.m_F)
                {
                    // A quad a,b,c,d is split along its a–c diagonal into triangles a,b,c and
                    // a,c,d, matching the two triangles per quad counted in the first pass. A face
                    // that is neither a triangle nor a quad writes nothing.
                    if (face.IsTriangle())
                    {
                        // Face indices are local to the mesh, so vertexOffset is added to make
                        // them refer to the concatenated vertex array; with 4 earlier vertices,
                        // local index 2 becomes 6.
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(1);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(2);
                        index2++;
                    }
                    else if (face.IsQuad())
                    {
                        //triangle 1
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(1);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(2);
                        index2++;

                        //triangle 2
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(2);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(3);
                        index2++;
                    }
                }

                // uv
                try
                {
                if (uv != null)
                {
                    // V is stored negated, flipping textures vertically, so (0.25, 0.75) is
                    // written as (0.25, -0.75). Writing starts after the uv entries of earlier
                    // meshes.
                    for (int index3 = 0; index3 < om.m_T.Count(); index3++)
                    {
                        uv[uvOffset * 2 * texturePerVertex + 2 * index3] = om.m_T.get_X(index3);
                        uv[uvOffset * 2 * texturePerVertex + 2 * index3 + 1] = -om.m_T.get_Y(index3);
                    }
                }
                else
                {
                    for (int index3 = 0; index3 < om.m_V.Count(); index3++)
                    {
                        uv[uvOffset * 2 * texturePerVertex + index3] = 0.0f;
                        uv[uvOffset * 2 * texturePerVertex + index3 + 1] = 0.0f;
                    }
                }
                }
                catch (Exception e)
                {
                    // Any exception while writing texture coordinates is logged and uv is set to
                    // null, so the layer is then treated as untextured.
                    uv = null;
                    WriteLog.Write(e.ToString());
                }
                // Advance the offsets by this mesh's totals so the next mesh appends after it. The
                // triangle count uses the same two-per-quad rule as the counting pass.
                vertexOffset += om.m_V.Count();
                facesOffset += om.TriangleCount() + om.QuadCount() * 2;
                uvOffset += om.m_V.Count() * texturePerVertex;
            }

        }


        /// <summary>
        /// Produces the same outputs as the other overload, but takes meshes from the supplied
        /// array, filtered by this layer's index, instead of generating them from the layer's
        /// objects. The document lookup only decides whether the layer has objects; when it has
        /// none, all outputs stay null even if the array holds meshes tagged with its index.
        /// </summary>
        private void getLayerFaces(ref Rhino.MRhinoDoc doc, Rhino.ArrayMRhinoObjectMesh meshes , Rhino.MRhinoLayer lr, out int[] faces, out float[] vertex, out float[] uv)
        {
            faces = null;
            vertex = null;
            uv = null;

            int vertexCount = 0;
            int facesCount = 0;
            int texturePerVertex = 0;

            Rhino.MRhinoObject[] objRef = null;
            doc.LookupObject(lr, ref objRef);
            if (objRef == null)
                return;

            getArrayFacesCount(meshes, ((int)lr.LayerIndex()), out facesCount, out vertexCount, out texturePerVertex);

            faces = new int[facesCount * 3];
            vertex = new float[vertexCount * 3];

            if (texturePerVertex > 0)
                uv = new float[vertexCount * 2 * texturePerVertex];

            WriteLog.Write("texturePerVertex: " + texturePerVertex);

            int vertexOffset = 0;
            int facesOffset = 0;
            int uvOffset = 0;

            foreach(Rhino.MRhinoObjectMesh om1 in meshes)
            {
                // Meshes on other layers are skipped without advancing the offsets, keeping writes
                // aligned with the filtered counts from the first pass.
                if (om1.m_mesh_attributes.m_layer_index != lr.LayerIndex())
                    continue;

                OpenNURBS.OnMesh om = om1.GetMesh();

                for (int index = 0; index < om.m_V.Count(); index++)
                {
                    float x = om.m_V.get_X(index);
                    float y = om.m_V.get_Y(index);
                    float z = om.m_V.get_Z(index);
                    vertex[vertexOffset * 3 + index * 3] = x * scale;
                    vertex[vertexOffset * 3 + index * 3 + 1] = y * scale;
                    vertex[vertexOffset * 3 + index * 3 + 2] = z * scale;
                }

                int index2 = 0;
                foreach (OpenNURBS.OnMeshFace face in om.m_F)
                {
                    if (face.IsTriangle())
                    {
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(1);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(2);
                        index2++;
                    }
                    else if (face.IsQuad())
                    {
                        //triangle 1
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(1);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(2);
                        index2++;

                        //triangle 2
                        faces[facesOffset * 3 + index2 * 3] = vertexOffset + face.get_vi(0);
                        faces[facesOffset * 3 + index2 * 3 + 1] = vertexOffset + face.get_vi(2);
                        faces[facesOffset * 3 + index2 * 3 + 2] = vertexOffset + face.get_vi(3);
                        index2++;
                    }
                }

                // uv
                try
                {
                    if (uv != null)
                    {
                        for (int index3 = 0; index3 < om.m_T.Count(); index3++)
                        {
                            // As in the object overload, V is negated and writing starts after the
                            // uv entries of earlier meshes.
                            uv[uvOffset * 2 * texturePerVertex + 2 * index3] = om.m_T.get_X(index3);
                            uv[uvOffset * 2 * texturePerVertex + 2 * index3 + 1] = -om.m_T.get_Y(index3);
                        }
                    }
                    else
                    {
                        for (int index3 = 0; index3 < om.m_V.Count(); index3++)
                        {
                            uv[uvOffset * 2 * texturePerVertex + index3] = 0.0f;
                            uv[uvOffset * 2 * texturePerVertex + index3 + 1] = 0.0f;
                        }
                    }
                }
                catch (Exception e)
                {
                    uv = null;
                    WriteLog.Write(e.ToString());
                }

                // Offsets advance only for meshes of this layer, so the arrays are packed with no
                // gaps.
                vertexOffset += om.m_V.Count();
                facesOffset += om.TriangleCount() + om.QuadCount() * 2;
                uvOffset += om.m_V.Count() * texturePerVertex;
            }

        }


        /// <summary>
        /// Writes each listed mesh-parameter field as a "label : value" line to a text file named
        /// after nazwa in a fixed folder. append is false, so an existing file of that name is
        /// replaced.
        /// </summary>
        public void saveParametrs(OpenNURBS.OnMeshParameters m, String nazwa)
        {
            System.IO.StreamWriter str = new System.IO.StreamWriter(String.Format("C:\\param\\{0}.txt", nazwa), false);
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format("max angle : {0}", m.m_grid_angle));
            sb.AppendLine(String.Format("aspect : {0}", m.m_grid_aspect_ratio));
            sb.AppendLine(String.Format("min_edge_length : {0}", m.m_min_edge_length));
            sb.AppendLine(String.Format("max_edge_length : {0}", m.m_max_edge_length));
            sb.AppendLine(String.Format("tolerance : {0}", m.m_tolerance));
            sb.AppendLine(String.Format("grid_min_count : {0}", m.m_grid_min_count));
            sb.AppendLine(String.Format("m.m_bSimplePlane : {0}", m.m_bSimplePlanes));
            sb.AppendLine(String.Format("refine : {0}", m.m_bRefine));
            sb.AppendLine(String.Format("jagged : {0}", m.m_bJaggedSeams));
            sb.AppendLine(String.Format("m.m_bComputeCurvature : {0}", m.m_bComputeCurvature));
            sb.AppendLine(String.Format("m.m_bCustomSettings : {0}", m.m_bCustomSettings));
            sb.AppendLine(String.Format("m.m_face_type: {0}", m.m_face_type));

            sb.AppendLine(String.Format("m.m_grid_amplification : {0}", m.m_grid_amplification));
            sb.AppendLine(String.Format("m.m_grid_max_count : {0}", m.m_grid_max_count));
            sb.AppendLine(String.Format(" m.m_min_tolerance : {0}", m.m_min_tolerance));
            sb.AppendLine(String.Format("m.m_refine_angle : {0}", m.m_refine_angle));
            sb.AppendLine(String.Format("m.m_relative_tolerance : {0}", m.m_relative_tolerance));
            sb.AppendLine(String.Format("m.m_texture_range : {0}", m.m_texture_range));
            

            str.Write(sb.ToString());
            str.Close();

        }

        /// <summary>
        /// Builds a standalone layer from one object's render mesh. Returns null when counting
        /// finds no vertices or the object has no geometry or Brep form. Coordinates are copied
        /// without Scale, and normals are set to empty arrays.
        /// </summary>
        private Weldatix.Open3D.Storage.ObjectLayer createLayerFromObject(Rhino.MRhinoObject mObj)
        {
            int numVertex;
            int numFaces;
            getFacesCount(mObj, out numFaces, out numVertex);
            if (numVertex == 0)
            {
                return null;
            }

            Weldatix.Open3D.Storage.ObjectLayer mLayer = new Weldatix.Open3D.Storage.ObjectLayer();
            mLayer.Faces = new int[numFaces * 3];
            mLayer.Vertices = new float[numVertex * 3];
            mLayer.NormalFaces = new int[0];
            mLayer.Normals = new float[0];

            // The object's render mesh parameters are read, refinement and simple planes are
            // switched on, and the result is written back to the object before its Brep mesh is
            // read.
            OpenNURBS.OnMeshParameters omp = new OpenNURBS.OnMeshParameters();
            mObj.GetRenderMeshParameters(ref omp);
            omp.m_bRefine = true;
            omp.m_bSimplePlanes = true;
            
            mObj.SetRenderMeshParameters((OpenNURBS.IOnMeshParameters)omp);
            

            

            OpenNURBS.IOnGeometry corrGeo = mObj.Geometry();
            if (corrGeo != null)
            {
                OpenNURBS.OnBrep loBrep = corrGeo.BrepForm();
                if (loBrep != null)
                {
                    OpenNURBS.IOnMesh[] loMeshes = null;
                    loBrep.GetMesh(OpenNURBS.IOn.mesh_type.render_mesh, ref loMeshes);

                    foreach (OpenNURBS.IOnMesh iom in loMeshes)
                    {
                        OpenNURBS.OnMesh om = (OpenNURBS.OnMesh)iom;
                        for (int index = 0; index < om.m_V.Count(); index++)
                        {
                            float x = om.m_V.get_X(index);
                            float y = om.m_V.get_Y(index);
                            float z = om.m_V.get_Z(index);
                            mLayer.Vertices[index * 3] = x;
                            mLayer.Vertices[index * 3 + 1] = y;
                            mLayer.Vertices[index * 3 + 2] = z;
                        }
                        int index2 = 0;
                        foreach (OpenNURBS.OnMeshFace face in om.m_F)
                        {
                            // Quads are split the same way as in getLayerFaces, into a,b,c and
                            // a,c,d.
                            if (face.IsTriangle())
                            {
                                mLayer.Faces[index2 * 3] = face.get_vi(0);
                                mLayer.Faces[index2 * 3 + 1] = face.get_vi(1);
                                mLayer.Faces[index2 * 3 + 2] = face.get_vi(2);

                                index2++;
                            }
                            else if (face.IsQuad())
                            {
                                //triangle 1
                                mLayer.Faces[index2 * 3] = face.get_vi(0);
                                mLayer.Faces[index2 * 3 + 1] = face.get_vi(1);
                                mLayer.Faces[index2 * 3 + 2] = face.get_vi(2);
                                index2++;

                                //triangle 2
                                mLayer.Faces[index2 * 3] = face.get_vi(0);
                                mLayer.Faces[index2 * 3 + 1] = face.get_vi(2);
                                mLayer.Faces[index2 * 3 + 2] = face.get_vi(3);
                                index2++;
                            }
                        }
                    }
                }
                else //tutaj mogą być powierzchnie itp
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            return mLayer;
        }



        /// <summary>
        /// Builds one layer for a Rhino layer by converting each of its objects with
        /// createLayerFromObject and combining the results through ObjectLayer.Merge; objects that
        /// yield null are skipped. Name and material come from the Rhino layer. Returns null when
        /// the layer has no objects.
        /// </summary>
        private Weldatix.Open3D.Storage.ObjectLayer createMergedLayerFromRhinoLayer(Rhino.MRhinoLayer rl, Rhino.MRhinoDoc doc)
        {
            Weldatix.Open3D.Storage.ObjectLayer mLayer = new Weldatix.Open3D.Storage.ObjectLayer();
            mLayer.Name = rl.LayerName();
            mLayer.Material = createMaterialFromRhino(rl.LayerMaterial());

            mLayer.NormalFaces = new int[0];
            mLayer.Normals = new float[0];

            Rhino.MRhinoObject[] objArray = null;
            doc.LookupObject((Rhino.IRhinoLayer)rl, ref objArray);
            if (objArray == null)
                return null;

            foreach (Rhino.MRhinoObject obj in objArray)
            {
                Weldatix.Open3D.Storage.ObjectLayer oLayer = createLayerFromObject(obj);
                
                if(oLayer != null)
                    mLayer.Merge(oLayer);
            }
            
            return mLayer;
        }


        /// <summary>
        /// Object-based layer builder used by createMeshFromDoc(ref doc). It names the layer,
        /// converts its material, fills geometry through getLayerFaces, and returns null when the
        /// layer has no objects.
        /// </summary>
        private Weldatix.Open3D.Storage.ObjectLayer createLayerFromRhinoLayer(Rhino.MRhinoLayer rl, Rhino.MRhinoDoc doc)
        {
            Weldatix.Open3D.Storage.ObjectLayer mLayer = new Weldatix.Open3D.Storage.ObjectLayer();
            mLayer.Name = rl.LayerName();
            mLayer.Material = createMaterialFromRhino(rl.LayerMaterial());

            
            float[] vertex = null;
            int[] faces = null;
            float[] uv = null;

            getLayerFaces(ref doc, rl, out faces, out vertex, out uv);
            if (vertex == null)
                return null;

            mLayer.Vertices = vertex;
            mLayer.Faces = faces;
            if (uv == null)
                WriteLog.Write("uv null");
            else
            {
                WriteLog.Write("settin uv: " +  uv.Length);
                // Per-vertex uv is expanded to one pair per triangle corner before
                // checkDuplicateVertices rewrites face indices. In the other order, a corner
                // redirected to a duplicate vertex would take that vertex's texture coordinates
                // instead of its own.
                uv = convertUV2triangleOriented(uv, faces);
                WriteLog.Write("settin uv: " + uv.Length);
                mLayer.Textures = uv;
                mLayer.TxtPerVertex = 2;
            }
            // Runs last so that it rewrites only the index array; vertices and the corner-ordered
            // textures are left as built.
            checkDuplicateVertices(mLayer);
            return mLayer;
        }


        /// <summary>
        /// Same as the other overload, but geometry comes from the supplied mesh array through the
        /// mesh-based getLayerFaces.
        /// </summary>
        private Weldatix.Open3D.Storage.ObjectLayer createLayerFromRhinoLayer(Rhino.MRhinoLayer rl, Rhino.MRhinoDoc doc, Rhino.ArrayMRhinoObjectMesh meshes)
        {
            Weldatix.Open3D.Storage.ObjectLayer mLayer = new Weldatix.Open3D.Storage.ObjectLayer();
            mLayer.Name = rl.LayerName();
            mLayer.Material = createMaterialFromRhino(rl.LayerMaterial());


            float[] vertex = null;
            int[] faces = null;
            float[] uv = null;

            getLayerFaces(ref doc, meshes, rl, out faces, out vertex, out uv);
            if (vertex == null)
                return null;

            mLayer.Vertices = vertex;
            mLayer.Faces = faces;
            if (uv == null)
                WriteLog.Write("uv null");
            else
            {
                WriteLog.Write("settin uv: " + uv.Length);
                uv = convertUV2triangleOriented(uv, faces);
                WriteLog.Write("settin uv: " + uv.Length);
                mLayer.Textures = uv;
                mLayer.TxtPerVertex = 2;
            }
            checkDuplicateVertices(mLayer);
            return mLayer;
        }


        /// <summary>
        /// Gathers one u,v pair per face index, giving two floats for each triangle corner in face
        /// order; faces [0,2,3] give [u0,v0,u2,v2,u3,v3]. It reads uv as two floats per vertex.
        /// </summary>
        private float[] convertUV2triangleOriented(float[] uv, int[] f)
        {
            float[] convertedUV = new float[f.Length * 2];
            for(int i = 0; i < f.Length; i++)
            {
                convertedUV[i * 2] = uv[f[i] * 2];
                convertedUV[i * 2 + 1] = uv[f[i] * 2 + 1];
            }
            return convertedUV;
        }


        /// <summary>
        /// Orders vertices by X, then Y, then Z. Equal rounded coordinates compare as 0, which lets
        /// SortedList treat two positions as the same key.
        /// </summary>
        private class VertexCompare : IComparer<Vertex>
        {
            public int Compare( Vertex a, Vertex b )
            {
 	            if (a.X > b.X)
                    return 1;
                else if (a.X < b.X)
                    return -1;
                else if (a.Y > b.Y)
                    return 1;
                else if (a.Y < b.Y)
                    return -1;
                else if (a.Z > b.Z)
                    return 1;
                else if (a.Z < b.Z)
                    return -1;
                else
                    return 0;
            }

        }

        /// <summary>
        /// Position holder whose setters round through decimal to ScalePrecision decimal places, so
        /// float values that differ only beyond that place compare equal; with 6 places, 1.0000001
        /// is stored as 1. The conversion to decimal throws OverflowException for NaN, infinity or
        /// magnitudes beyond decimal's range.
        /// </summary>
        private class Vertex
        {
            private float x, y, z;
            private int scalePrecision = 6;
            public int ScalePrecision
            {
                get { return scalePrecision; }
                set { scalePrecision = value; }
            }
            public float X
            {
                get { return x; }
                // Rounding uses the precision in force at assignment, so ScalePrecision must be
                // set before X, Y and Z; the object initializer in checkDuplicateVertices sets it
                // first.
                set { x = (float)Math.Round( (decimal)value, scalePrecision); }
            }

            public float Y
            {
                get { return y; }
                set { y = (float)Math.Round((decimal)value, scalePrecision); }
            }
            public float Z
            {
                get { return z; }
                set { z = (float)Math.Round((decimal)value, scalePrecision); }
            }
        }

        /// <summary>
        /// Walks every face corner and keys its rounded position in a sorted list. The first index
        /// seen for a position is stored, and later corners at the same position are rewritten to
        /// that index. If vertices 7 and 12 both sit at (1,2,3) and a face references 7 first,
        /// later references to 12 become 7. Vertices no face references are never checked, and no
        /// vertex is removed.
        /// </summary>
        private void checkDuplicateVertices(Open3D.Storage.ObjectLayer l)
        {
            int ScaleSP = 6;

            //find duplicate vertexes
            SortedList<Vertex, int> duplicates = new SortedList<Vertex, int>(new VertexCompare());


            for (int i = 0; i < l.Faces.Length; i++)
            {
                Vertex v = new Vertex
                {
                    ScalePrecision = ScaleSP,
                    X = l.Vertices[l.Faces[i] * 3],
                    Y = l.Vertices[l.Faces[i]* 3 + 1],
                    Z = l.Vertices[l.Faces[i] * 3 + 2],
                };
                
                if (duplicates.ContainsKey(v))
                {
                    // The corner now points at the earlier vertex; its own vertex stays in the
                    // array.
                    l.Faces[i] = duplicates[v];
                }
                else
                    duplicates.Add( v, l.Faces[i]);
            }
        }

        private static int compareVertex(Vertex a, Vertex b)
        {
            if (a.X > b.X)
                return 1;
            else if (a.X < b.X)
                return -1;
            else if (a.Y > b.Y)
                return 1;
            else if (a.Y < b.Y)
                return -1;
            else if (a.Z > b.Z)
                return 1;
            else if (a.Z < b.Z)
                return -1;
            else
                return 0;
        }


        private void checkMesh(Open3D.Storage.ObjectMesh m)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter("check.txt");

            foreach(Open3D.Storage.ObjectLayer l in m.Layers)
            {
                int iF = 0;
                int iV = 0;
                int maxF = 0;
                sw.WriteLine(l.Name);

                if (l.Vertices == null)
                    sw.WriteLine("brak vertices");
                else
                {
                    string v = l.Vertices.Length.ToString();
                    sw.WriteLine("Vertex " + v);
                }
                if (l.Faces == null)
                    sw.WriteLine("brak faces");
                else
                {
                    string f = l.Faces.Length.ToString();
                    sw.WriteLine("Faces " + f);
                }

                foreach (float v in l.Vertices)
                {
                    float f = ((float)v);
                    if (f == 0)
                        iV++;
                }

                foreach (int f in l.Faces)
                {
                    maxF = Math.Max(f, maxF);
                    if (f == 0) { iF++; }
                }


                sw.WriteLine("Null V: {0} F: {1} MaxF: {2}", iV, iF, maxF);
            }

            sw.Close();
        }


        /// <summary>
        /// Exports the document's layers in layer-table sorted order using the object-based
        /// builder, dropping layers that come back null or report no faces. A layer whose name
        /// matches one already added is appended to it with Merge instead of becoming a second
        /// entry.
        /// </summary>
        public Weldatix.Open3D.Storage.ObjectMesh createMeshFromDoc(ref Rhino.MRhinoDoc doc)
        {
            Weldatix.Open3D.Storage.ObjectMesh objMesh = new Weldatix.Open3D.Storage.ObjectMesh();
            Rhino.IRhinoLayer[] rlArray = null;

            doc.m_layer_table.GetSortedList(out rlArray);

            foreach (Rhino.IRhinoLayer rl in rlArray)
            {
                Rhino.MRhinoLayer rhl = (Rhino.MRhinoLayer)rl;
                Weldatix.Open3D.Storage.ObjectLayer oLayer = createLayerFromRhinoLayer(rhl, doc);

                if (oLayer != null && oLayer.NumFaces > 0)
                {
                    Weldatix.Open3D.Storage.ObjectLayer l = null;
                    // Linear search by name; the first match wins, so every later layer with the
                    // same name accumulates into it.
                    foreach (Weldatix.Open3D.Storage.ObjectLayer ll in ((System.Collections.CollectionBase)objMesh.Layers))
                    {
                        if (ll.Name == oLayer.Name)
                        {
                            l = ll;
                            break;
                        }
                    }
                    if (l != null)
                    {
                        Merge( l, oLayer);
                    }
                    else
                    {
                        objMesh.Layers.Add(oLayer);
                    }
                }
            }
            return objMesh;
        }


        /// <summary>
        /// Appends newLayer's vertices after dst's and shifts its face indices by dst's vertex
        /// count; with 10 existing vertices (30 floats), new index 5 becomes 15. Texture arrays are
        /// concatenated only when both layers have non-empty ones; otherwise dst ends up with null
        /// textures. Textures are stored per triangle corner, so the concatenated uv stays aligned
        /// with the concatenated faces.
        /// </summary>
        private void Merge( Weldatix.Open3D.Storage.ObjectLayer dst, Weldatix.Open3D.Storage.ObjectLayer newLayer)
        {
            float[] newVertices = new float[dst.Vertices.Length + newLayer.Vertices.Length];
            dst.Vertices.CopyTo(newVertices, 0);
            newLayer.Vertices.CopyTo(newVertices, dst.Vertices.Length);

            //now faces

            int[] newFaces = new int[dst.Faces.Length + newLayer.Faces.Length];
            dst.Faces.CopyTo(newFaces, 0);
            int shiftFaces = dst.Faces.Length;
            // Each vertex takes three floats, so the float count divided by 3 is the index where
            // newLayer's vertices start.
            int shiftVertex = dst.Vertices.Length / 3;

            for(int i = 0 ; i < newLayer.Faces.Length ; i++ )
            {
                newFaces[shiftFaces + i] = newLayer.Faces[i] + shiftVertex;
            }

            //now uv

            float[] newUV = null;
            if (dst.Textures != null && dst.Textures.Length > 0 && newLayer.Textures != null && newLayer.Textures.Length > 0)
            {
                newUV = new float[dst.Textures.Length + newLayer.Textures.Length];
                dst.Textures.CopyTo(newUV, 0);
                newLayer.Textures.CopyTo(newUV, dst.Textures.Length);
            }
            else
                newUV = null;

            dst.Vertices = newVertices;
            dst.Faces = newFaces;
            dst.Textures = newUV;
        }

        /// <summary>
        /// Same layer loop and name merging as the other overload, but each layer's geometry comes
        /// from the supplied mesh array, filtered by layer index.
        /// </summary>
        public Weldatix.Open3D.Storage.ObjectMesh createMeshFromDoc(Rhino.MRhinoDoc doc, Rhino.ArrayMRhinoObjectMesh meshes)
        {
            Weldatix.Open3D.Storage.ObjectMesh objMesh = new Weldatix.Open3D.Storage.ObjectMesh();
            Rhino.IRhinoLayer[] rlArray = null;

            doc.m_layer_table.GetSortedList(out rlArray);

            foreach (Rhino.IRhinoLayer rl in rlArray)
            {
                Rhino.MRhinoLayer rhl = (Rhino.MRhinoLayer)rl;
                Weldatix.Open3D.Storage.ObjectLayer oLayer = createLayerFromRhinoLayer(rhl, doc, meshes);

                if (oLayer != null && oLayer.NumFaces > 0)
                {
                    Weldatix.Open3D.Storage.ObjectLayer l = null;
                    foreach (Weldatix.Open3D.Storage.ObjectLayer ll in ((System.Collections.CollectionBase)objMesh.Layers))
                    {
                        if (ll.Name == oLayer.Name)
                        {
                            l = ll;
                            break;
                        }
                    }
                    if (l != null)
                    {
                        Merge( l, oLayer);
                    }
                    else
                    {
                        objMesh.Layers.Add(oLayer);
                    }
                }
            }
            return objMesh;
        }
    }
}
