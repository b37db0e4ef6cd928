using System;
using System.Collections;
using System.Collections.Generic;
using slf = log4net;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Geometry3D;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// A layer of object is a mesh of vertices,
    /// along with the faces and normals formed
    /// by those vertices.
    /// </summary>
    public class ObjectLayer
    {
        #region Private Fields

        /// <summary>
        /// Internal Id of the layer.
        /// </summary>
        private int id = -1;

        /// <summary>
        /// Name of the object.
        /// </summary>
        private string name;

        /// <summary>
        /// Transform applied to the layer.
        /// </summary>
        private Matrix4 transform = Matrix4.Identity;

        /// <summary>
        /// Mesh material associated to the layer.
        /// </summary>
        protected MaterialStorage material = null;

        /// <summary>
        /// Mesh of texture-coords
        /// </summary>
        internal float[] textures;

        /// <summary>
        /// Correspondent UV Faces
        /// (in case of the same vertex with different UV)
        /// </summary>
        private int[] txtFaces = null;

        /// <summary>
        /// Number of UV per vertex
        /// </summary>
        private int txtPerVertex = 2;

        /// <summary>
        /// Vertex mesh
        /// </summary>
        internal float[] vertices;

        /// <summary>
        /// Normal mesh
        /// </summary>
        internal float[] normals;

        /// <summary>
        /// Correspondent Normal Faces
        /// (in case of the same vertex with different Normal)
        /// </summary>
        private int[] normalFaces = null;

        /// <summary>
        /// Face mesh texturized.
        /// </summary>
        internal int[] faces;

        /// <summary>
        /// Number of vertices in the layer
        /// </summary>
        internal int numVertices;

        /// <summary>
        /// Number of textures in the layer
        /// </summary>
        internal int numTextures;

        /// <summary>
        /// Number of normals in the layer
        /// </summary>
        internal int numNormals;

        /// <summary>
        /// Number of faces in the layer
        /// </summary>
        internal int numFaces;
        
        #region BOUND
        /// <summary>
        /// X Minimun
        /// </summary>
		internal float minX;

        /// <summary>
        /// Y Minimun
        /// </summary>
		internal float minY;

        /// <summary>
        /// Z Minimun
        /// </summary>
		internal float minZ;

        /// <summary>
        /// X Maximun
        /// </summary>
		internal float maxX;

        /// <summary>
        /// Y Maximun
        /// </summary>
		internal float maxY;

        /// <summary>
        /// Z Maximun
        /// </summary>
		internal float maxZ;
        #endregion

        /// <summary>
        /// Scattering dart
        /// </summary>
        private ScatteringDarts scattering = null;

        /// <summary>
        /// Texture Builder
        /// </summary>
        private TxtMapperStorage textureBuilder = null;

        /// <summary>
        /// A read errors ocured
        /// </summary>
		public bool readError = false;

        /// <summary>
        /// If true, object was modified
        /// </summary>
        private bool modified = false;

        /// <summary>
        /// Per triangle, the index in FaceSublayersNames of the layer it came from (MeshLodService)
        /// </summary>
        public int[] FaceSublayers = null;

        /// <summary>
        /// Names of the layers that FaceSublayers points at
        /// </summary>
        public string[] FaceSublayersNames = null;



        #endregion

        #region Properties

        /// <summary>
        /// Affine transform applied to the layer.
        /// </summary>
        public Matrix4 Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        /// <summary>
        /// Gets or sets the id of this object.
        /// </summary>
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Name of the object
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Material attached
        /// </summary>
        public MaterialStorage Material
        {
            get { return material; }
            set { material = value; }
        }

        /// <summary>
        /// Vertex Number
        /// </summary>
        public int NumVertices
        {
            get { return numVertices; }
            set { numVertices = value; }
        }

        /// <summary>
        /// Texture Number
        /// </summary>
        public int NumTextures
        {
            get { return this.numTextures; }
        }

        /// <summary>
        /// Get/Set if each vertex has more than one texture
        /// </summary>
        public int TxtPerVertex
        {
            get { return this.txtPerVertex; }
            set { this.txtPerVertex = value; }
        }

        /// <summary>
        /// Normal Number
        /// </summary>
        public int NumNormals
        {
            get { return this.numNormals; }
        }

        /// <summary>
        ///  Faces Number
        /// </summary>
        public int NumFaces
        {
            get { return numFaces; }
            set { numFaces = value; }
        }

        /// <summary>
        /// Minimun X for boundary box
        /// </summary>
        public float MinX
        {
            get { return minX; }
            set { minX = value; }
        }

        /// <summary>
        /// Minimun Y for boundary box
        /// </summary>
        public float MinY
        {
            get { return minY; }
            set { minY = value; }
        }

        /// <summary>
        /// Minimun Z for boundary box
        /// </summary>
        public float MinZ
        {
            get { return minZ; }
            set { minZ = value; }
        }

        /// <summary>
        /// Maximun X for boundary box
        /// </summary>
        public float MaxX
        {
            get { return maxX; }
            set { maxX = value; }
        }

        /// <summary>
        /// Maximun Y for boundary box
        /// </summary>
        public float MaxY
        {
            get { return maxY; }
            set { maxY = value; }
        }

        /// <summary>
        /// Maximun Z for boundary box
        /// </summary>
        public float MaxZ
        {
            get { return maxZ; }
            set { maxZ = value; }
        }

        /// <summary>
        /// Texture per vertex (two values: u and v, in exported model they are in [0;1])
        /// </summary>
        public float[] Textures
        {
            get { return textures; }
            set
            {
                textures = value;
                if (value == null)
                    numTextures = 0;
                else
                    numTextures = textures.Length / 2;
            }
        }

        /// <summary>
        /// Vertices (x, y, z)
        /// </summary>
        public float[] Vertices
        {
            get { return vertices; }
            set 
            { 
                vertices = value;
                // numVertices follows the array length. Assigning null throws here, unlike
                // Textures and Normals.
                numVertices = vertices.Length / 3;
            }
        }

        /// <summary>
        /// Normal per face!!! (x, y, z)
        /// </summary>
        public float[] Normals
        {
            get { return normals; }
            set 
            { 
                normals = value;
                numNormals = 0;
                if (value != null)
                    numNormals = normals.Length / 3;
            }
        }

        /// <summary>
        /// A Face
        /// </summary>
        public int[] Faces
        {
            get { return faces; }
            set 
            { 
                faces = value;
                numFaces = faces.Length / 3;
            }
        }

        /// <summary>
        /// Correspondent UV Faces
        /// (in case of the same vertex with different UV)
        /// </summary>
        public int[] TxtFaces
        {
            get { return txtFaces; }
            set { this.txtFaces = value; }
        }

        /// <summary>
        /// Correspondent Normal Faces
        /// (in case of the same vertex with different Normal)
        /// </summary>
        public int[] NormalFaces
        {
            get { return normalFaces; }
            set { this.normalFaces = value; }
        }

        /// <summary>
        /// Scattering darts
        /// </summary>
        public ScatteringDarts ScatteringDarts
        {
            get { return this.scattering; }
            set { this.scattering = value; }
        }

        /// <summary>
        /// Texture builder
        /// </summary>
        public TxtMapperStorage TextureBuilder
        {
            get { return this.textureBuilder; }
            set { this.textureBuilder = value; }
        }

        /// <summary>
        /// Gets if the object was modified
        /// </summary>
        public bool Modified
        {
            get { return modified; }
            set { this.modified = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
		public ObjectLayer()
		{
			// Clear resets the counts, so the counts set before it by the sized constructor end up
			// as zero.
			Clear();
		}

        /// <summary>
        /// Create an empty layer with a given number of vertices and faces.
        /// </summary>
        /// <param name="numVertices">The number of vertices.</param>
        /// <param name="numFaces">The number of faces.</param>
		public ObjectLayer(int numVertices, int numFaces)
		{
			// These counts are overwritten by Clear right after.
			this.numVertices = numVertices;
			this.numFaces = numFaces;
			Clear();
		}

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Sets the texture coordinates for the layer from u-v values per face and texture indexes per face.
        /// </summary>
        /// <param name="vertexUV">The u-v values.</param>
        /// <param name="triIndexUV">The triangle indexes.</param>
        public void SetTextures( float[] vertexUV, int[] triIndexUV )
        {
            // The result is per-triangle UVs, so any separate UV index array is dropped.
            this.textures = GeomUtils.ConvertUVToPerTriangles( vertexUV, triIndexUV );
            if (textures != null)
                this.numTextures = this.textures.Length / 2;
            this.txtFaces = null;
        }
        
        /// <summary>
        /// Clears the vertices, faces, etc
        /// </summary>
        public virtual void Clear()
        {
			textures = null;
            txtFaces = null;
            vertices = null;
            normals = null;
            faces = null;

            numVertices = 0;
            numTextures = 0;
            numNormals = 0;
            numFaces = 0;

			// The inverted extremes make the first Min/Max against a real point take that point.
			minX = minY = minZ = float.MaxValue;
			maxX = maxY = maxZ = float.MinValue;
        }

        /// <summary>
        /// Clone the layer
        /// </summary>
        /// <returns>Layer cloned</returns>
        public ObjectLayer Clone()
        {
            ObjectLayer o = new ObjectLayer();

            o.minX = this.minX;
            o.minY = this.minY;
            o.minZ = this.minZ;

            o.maxX = this.maxX;
            o.maxY = this.maxY;
            o.maxZ = this.maxZ;

            // Faces and vertices must be non-null here. Material and transform are shared, not
            // duplicated.
            o.faces = new int[this.faces.Length];
            this.faces.CopyTo(o.faces,0);

            // If the source has UV indices, they are deep-copied. The same pattern is used for
            // textures below.
            o.txtFaces = this.txtFaces;
            if (this.txtFaces != null)
            {
                o.txtFaces = new int[this.txtFaces.Length];
                this.txtFaces.CopyTo(o.txtFaces, 0);
            }

            o.material = this.material;

            if (this.normals != null)
            {
                o.normals = new float[this.normals.Length];
                this.normals.CopyTo(o.normals, 0);
            }
            
            o.numFaces = this.numFaces;
            o.numNormals = this.numNormals;
            o.numTextures = this.numTextures;
            o.numVertices = this.numVertices;

            o.textures = this.textures;
            if (this.textures != null)
            {
                o.textures = new float[this.textures.Length];
                this.textures.CopyTo(o.textures, 0);
            }

            o.vertices = new float[this.vertices.Length];
            this.vertices.CopyTo(o.vertices, 0);

            o.transform = this.transform;

            return o;
        }

        /// <summary>
        /// Build triangle x vertex UV
        /// </summary>
        /// <returns></returns>
        public float[] BuildTriangleUV()
        {
            // Expansion is done only for indexed two-component UVs.
            if (this.textures != null &&
                this.txtFaces != null &&
                this.txtPerVertex == 2)
            {
                float[] UV = GeomUtils.ConvertUVToPerTriangles(this.textures, this.txtFaces);
                return UV;
            }
            return null;
        }

        /// <summary>
        /// Verify UV, if it is not OK delete all UV and return false
        /// </summary>
        public bool VerifyUV()
        {
            // More than two floats per face index means the UVs cannot be per-triangle-corner
            // data.
            if (this.textures != null && this.textures.Length > (this.faces.Length * 2))
            {
                this.textures = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Buid normal face
        /// </summary>
        public void BuildFaceNormals(bool flipNormals)
        {
            this.normals = GeomUtils.ComputeFaceNormals(this.vertices, this.faces, flipNormals);
        }

        /// <summary>
        /// Verify normals , return false if it is impossible generate normals
        /// </summary>
        public bool VerifyFaceNormals()
        {
            // The result is discarded. Only whether normals can be computed matters.
            float[] normals = GeomUtils.ComputeFaceNormals(this.vertices, this.faces, false, true);
            if (normals == null)
                return false;
            return true;
        }

        /// <summary>
        /// Layer Duplicate
        /// </summary>
        /// <returns></returns>
        public ObjectLayer Duplicate()
        {
            ObjectLayer o = new ObjectLayer();

            o.minX = this.minX;
            o.minY = this.minY;
            o.minZ = this.minZ;

            o.maxX = this.maxX;
            o.maxY = this.maxY;
            o.maxZ = this.maxZ;

            // The arrays are shared by reference, so in-place edits (Flip, Resize,
            // TrasformVertices) affect both layers.
            o.faces = this.faces;

            o.txtFaces = this.txtFaces;

            o.material = this.material;

            o.normals = this.normals;

            o.numFaces = this.numFaces;
            o.numNormals = this.numNormals;
            o.numTextures = this.numTextures;
            o.numVertices = this.numVertices;

            o.textures = this.textures;

            o.vertices = this.vertices;

            o.transform = this.transform;

            return o;
        }

        /// <summary>
        /// Add a Layer
        /// </summary>
        /// <param name="layer"></param>
        public void Add(ObjectLayer layer)
        {
            // Offsets must be taken before the counts grow below.
            int verticeBase = numVertices * 3;
            int faceBase = numFaces * 3;

            // Vertices
            float[] vertex2 = layer.Vertices;

            // Sizing uses the stored counts, which must agree with the array lengths of both
            // layers.
            float[] n_vertices = new float[(this.numVertices + layer.NumVertices) * 3];

            if (this.vertices != null)
            {
                for (int i = 0; i < vertices.Length; i++)
                    n_vertices[i] = vertices[i];
            }

            for (int p = 0; p < vertex2.Length; p++)
                n_vertices[verticeBase + p] = vertex2[p];

            this.vertices = n_vertices;

            // Faces
            int[] faces2 = layer.Faces;

            int[] n_faces = new int[(this.numFaces + layer.NumFaces) * 3];

            if (this.faces != null)
            {
                for (int i = 0; i < faces.Length; i++)
                    n_faces[i] = faces[i];
            }

            for (int p = 0; p < faces2.Length; p++)
                n_faces[faceBase + p] = this.numVertices + faces2[p];

            this.faces = n_faces;

            // Texture
            float[] uv = layer.Textures;
            if (this.numTextures + layer.numTextures > 0)
            {
                int o = 0;
                // The layer's own part is sized as six floats per existing face. If it had no
                // textures, that region is zero-filled so the other layer's coordinates stay
                // aligned to their faces.
                float[] n_uv = new float[(this.numFaces * 3 + Math.Max(layer.numTextures, layer.NumFaces * 3)) * 2];
                if (this.textures == null)
                {
                    for (int i = 0; i < this.numFaces * 3 * 2; i++)
                        n_uv[i] = 0.0f;
                }
                else
                {
                    for (int i = 0; i < this.textures.Length; i++)
                        n_uv[i] = this.textures[i];
                }
                
                // The other layer's coordinates begin right after this layer's per-face region.
                o = this.numFaces * 3 * 2;
                if (uv != null)
                    for (int i = 0; i < uv.Length; i++)
                        n_uv[o + i] = uv[i];

                this.textures = n_uv;

            }

            this.numVertices += layer.NumVertices;
            this.numFaces += layer.NumFaces;
            this.numTextures = (this.textures == null) ? 0 : this.textures.Length / 2;



            // Bouding Box
            this.minX = Math.Min(this.minX, layer.minX);
            this.minY = Math.Min(this.minY, layer.minY);
            this.minZ = Math.Min(this.minZ, layer.minZ);
            this.maxX = Math.Max(this.maxX, layer.maxX);
            this.maxY = Math.Max(this.maxY, layer.maxY);
            this.maxZ = Math.Max(this.maxZ, layer.maxZ);
        }

        /// <summary>
        /// Builds the boundary box.
        /// </summary>
        public virtual void BuildBound()
        {
            try
            {
                this.minX = this.minY = this.minZ = float.MaxValue;
                this.maxX = this.maxY = this.maxZ = float.MinValue;

                // With fewer than one full point the bounds collapse to the origin. Any exception,
                // for example null vertices, is swallowed and leaves the sentinel values set
                // above.
                if (this.vertices.Length >= 3)
                {
                    for (int i = 0; i < vertices.Length; i += 3)
                    {
                        this.minX = Math.Min(minX, this.vertices[i]);
                        this.minY = Math.Min(minY, this.vertices[i + 1]);
                        this.minZ = Math.Min(minZ, this.vertices[i + 2]);

                        this.maxX = Math.Max(maxX, this.vertices[i]);
                        this.maxY = Math.Max(maxY, this.vertices[i + 1]);
                        this.maxZ = Math.Max(maxZ, this.vertices[i + 2]);
                    }
                }
                else
                {
                    this.minX = 0;this.minY = 0;this.minZ = 0;
                    this.maxX = 0;this.maxY = 0;this.maxZ = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Object bound
        /// </summary>
        /// <param name="min">min</param>
        /// <param name="max">max</param>
        public void Bound(ref Vector3 min, ref Vector3 max)
        {
            min.x = this.minX;
			min.y = this.minY;
			min.z = this.minZ;
            
            max.x = this.maxX;
			max.y = this.maxY;
			max.z = this.maxZ;
        }
        
        /// <summary>
        /// Sets the capacity of the texture builder to the number of faces
        /// </summary>
        public void EnsureIntegrity()
        {
            if (textureBuilder != null)
                textureBuilder.SetCapacity(this.NumFaces);
        }
        
        /// <summary>
        /// Extends the surface by a given offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public void Extrude(float offset)
        {
            // Each side moves by half the offset, so the total distance between the two surfaces
            // equals the requested offset.
            offset /= 2;

            // parallel surface
            ObjectLayer layer = this.Clone();
            // The copy is flipped so that its faces point the other way, which gives an
            // outward-facing closed shell once merged.
            layer.Flip();

            // vertex normals
            float[] normals = GeomUtils.ComputeVertexNormals(this.Vertices, this.Faces, false);

            // compute translation vector
            float[] translation = GetTranslationVector(normals, this);

            // translate original surface
			for (int i = 0; i < Vertices.Length; i += 3)
			{
				Vertices[i] += translation[i] * offset;
				Vertices[i + 1] += translation[i + 1] * offset;
				Vertices[i + 2] += translation[i + 2] * offset;
			}

            // translate parallel surface
            for (int i = 0; i < layer.Vertices.Length; i += 3)
            {
                layer.Vertices[i] -= translation[i] * offset;
                layer.Vertices[i + 1] -= translation[i + 1] * offset;
                layer.Vertices[i + 2] -= translation[i + 2] * offset;
            }

            // merge surfaces
            Merge(layer);

            // create borders
            CreateBorders();
        }

        /// <summary>
        /// Gets a value indicating whether this layer contains duplicate triangles.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this layer contains duplicate triangles; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsDuplicateTriangles()
        {
            Hashtable hashtable = new Hashtable();
            Hashtable triangles = new Hashtable();

            for (int i = 0; i < faces.Length; i += 3)
            {
                bool duplicateTriangle = true;

                // vertex 1
                string key = VertexKey(faces[i]);
                if (!hashtable.Contains(key))
                {
                    hashtable.Add(key, 0);
                    duplicateTriangle = false;
                }

                // vertex 2
                key = VertexKey(faces[i + 1]);
                if (!hashtable.Contains(key))
                {
                    hashtable.Add(key, 0);
                    duplicateTriangle = false;
                }

                // vertex 3
                key = VertexKey(faces[i + 2]);
                if (!hashtable.Contains(key))
                {
                    hashtable.Add(key, 0);
                    duplicateTriangle = false;
                }

                // triangle: the same three positions, in any order
                string[] keys = new string[] { VertexKey(faces[i]), VertexKey(faces[i + 1]), VertexKey(faces[i + 2]) };
                Array.Sort(keys, StringComparer.Ordinal);
                string triangleKey = string.Join(";", keys);
                if (!triangles.Contains(triangleKey))
                {
                    triangles.Add(triangleKey, 0);
                    duplicateTriangle = false;
                }

                if (duplicateTriangle)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Key of a vertex position, rounded to thousandths.
        /// </summary>
        private string VertexKey(int index)
        {
            return (int)(vertices[index * 3] * 1000) + "|" + (int)(vertices[index * 3 + 1] * 1000) + "|" + (int)(vertices[index * 3 + 2] * 1000);
        }

        /// <summary>
        /// Remove the linear triangles.
        /// </summary>
        public void RemoveLinearTriangles()
        {
            List<int> linearTrianglesList = new List<int>();

            // Added: remove two triangle with same vertices
            for (int i = 0; i < Faces.Length; )
            {
                // A triangle that repeats any vertex index is dropped without any geometric test.
                // The condition is true when any two of its three indices are equal.
                if (!(faces[i] != faces[i + 1] && faces[i + 1] != faces[i + 2]) || faces[i+2]== faces[i])
                {
                    linearTrianglesList.Add(i);
                    i += 3;
                    continue;
                }

                Vector3 v0 = new Vector3(vertices[faces[i] * 3], vertices[faces[i] * 3 + 1], vertices[faces[i] * 3 + 2]);
                Vector3 v1 = new Vector3(vertices[faces[i + 1] * 3], vertices[faces[i + 1] * 3 + 1], vertices[faces[i + 1] * 3 + 2]);
                Vector3 v2 = new Vector3(vertices[faces[i + 2] * 3], vertices[faces[i + 2] * 3 + 1], vertices[faces[i + 2] * 3 + 2]);

                float l1 = (v0 - v1).Length;
                float l2 = (v1 - v2).Length;
                float l0 = (v2 - v0).Length;
                
                // Exact float equality of summed edge lengths only catches perfectly collinear
                // points. RemoveLinearTriangles2 uses a tolerance instead.
                if (!((l1 + l2 != l0) && (l2 + l0 != l1)) || (l0 + l1) == l2)
                    linearTrianglesList.Add(i);
                i += 3;
            }

            // remove triangles
            List<int> newFaces = new List<int>();
            for (int i = 0; i < Faces.Length; i += 3)
            {
                if (!linearTrianglesList.Contains(i))
                {
                    newFaces.Add(Faces[i]);
                    newFaces.Add(Faces[i + 1]);
                    newFaces.Add(Faces[i + 2]);
                }
            }
            Faces = newFaces.ToArray();

            // remove texture coords (if any)
            if (textures != null)
            {
                List<float> newTextureList = new List<float>();
                for (int i = 0; i < textures.Length; i += 6)
                {
                    // Here linearTrianglesList holds face-array offsets (multiples of 3), and i /
                    // 2 turns a texture offset (a multiple of 6) into the same face offset. For
                    // example, texture floats 6..11 give 3, which is triangle 1.
                    if (!linearTrianglesList.Contains(i / 2))
                    {
                        newTextureList.Add(textures[i]);
                        newTextureList.Add(textures[i + 1]);
                        newTextureList.Add(textures[i + 2]);
                        newTextureList.Add(textures[i + 3]);
                        newTextureList.Add(textures[i + 4]);
                        newTextureList.Add(textures[i + 5]);
                    }
                }
                textures = newTextureList.ToArray();
            }
        }

        /// <summary>
        /// Remove the linear triangles.
        /// </summary>
        public void RemoveLinearTriangles2()
        {
            Hashtable linearTrianglesList = new Hashtable();

            // Added: remove two triangle with same vertices
            for (int i = 0; i < Faces.Length; )
            {
                if (!(faces[i] != faces[i + 1] && faces[i + 1] != faces[i + 2]) || faces[i+2]== faces[i])
                {
                    // Hashtable.Add throws on a duplicate key, but each face offset is visited
                    // only once, so this cannot happen.
                    linearTrianglesList.Add(i, i);
                    i += 3;
                    continue;
                }

                float XAB = vertices[faces[i] * 3] - vertices[faces[i + 1] * 3];
                float YAB = vertices[faces[i] * 3 + 1] - vertices[faces[i + 1] * 3 + 1];
                float ZAB = vertices[faces[i] * 3 + 2] - vertices[faces[i + 1] * 3 + 2];
                float LAB = MathUtil.Sqrt(XAB * XAB+ YAB * YAB + ZAB * ZAB);

                XAB = vertices[faces[i + 1] * 3] - vertices[faces[i + 2] * 3];
                YAB = vertices[faces[i + 1] * 3 + 1] - vertices[faces[i + 2] * 3 + 1];
                ZAB = vertices[faces[i + 1] * 3 + 2] - vertices[faces[i + 2] * 3 + 2];
                float LBC = MathUtil.Sqrt(XAB * XAB + YAB * YAB + ZAB * ZAB);

                XAB = vertices[faces[i + 2] * 3] - vertices[faces[i] * 3];
                YAB = vertices[faces[i + 2] * 3 + 1] - vertices[faces[i] * 3 + 1];
                ZAB = vertices[faces[i + 2] * 3 + 2] - vertices[faces[i] * 3 + 2];
                float LCA = MathUtil.Sqrt(XAB * XAB + YAB * YAB + ZAB * ZAB);

                // Absolute tolerance on edge length sums, so it is tighter, relative to size, for
                // large models than for small ones. Each of the three checks tests whether one
                // vertex lies on the segment between the other two.
                float Delta = 0.00001f;
                if (((Math.Abs(LAB + LBC - LCA) < Delta) ||
					 (Math.Abs(LBC + LCA - LAB) < Delta) ||
					 (Math.Abs(LCA + LAB - LBC) < Delta)))
					linearTrianglesList.Add (i, i);
				i += 3;
            }

            // remove triangles
            List<int> newFaces = new List<int>();
            for (int i = 0; i < Faces.Length; i += 3)
            {
                if (!linearTrianglesList.Contains(i))
                {
                    newFaces.Add(Faces[i]);
                    newFaces.Add(Faces[i + 1]);
                    newFaces.Add(Faces[i + 2]);
                }
            }
            Faces = newFaces.ToArray();

            // remove texture coords (if any)
            if (textures != null && linearTrianglesList.Count > 0)
			{
                List<float> newTextureList = new List<float>();
				for (int i = 0; i < textures.Length; i += 6)
				{
                    // The keys are face offsets, so i / 2 maps texture offset 6k to face offset
                    // 3k.
                    if (!linearTrianglesList.Contains(i/2))
					{
						newTextureList.Add(textures[i]);
						newTextureList.Add(textures[i+1]);
						newTextureList.Add(textures[i+2]);
						newTextureList.Add(textures[i+3]);
						newTextureList.Add(textures[i+4]);
						newTextureList.Add(textures[i+5]);
					}
				}
				textures = newTextureList.ToArray();
			}
        }

        /// <summary>
        /// Joins the duplicate vertices.
        /// </summary>
        public void JoinDuplicateVertices()
        {
            // normals and textures are not handled (just because we didn't need them so far)
            SortedList<Vector3, int> vList = new SortedList<Vector3, int>(new Vector3Compare());

            // Every face index is redirected to the first index seen with equal coordinates under
            // Vector3Compare. Vertices that no longer have a reference stay in the array until
            // RemoveUselessVertex is run.
            for (int i = 0; i < Faces.Length; i++)
            {
                Vector3 vertex = new Vector3(Vertices[Faces[i] * 3], Vertices[Faces[i] * 3 + 1], Vertices[Faces[i] * 3 + 2]);
                if (vList.ContainsKey(vertex))
                    Faces[i] = vList[vertex];
                else
                    vList.Add(vertex, Faces[i]);
            }
        }

        /// <summary>
        /// Joins the duplicate vertices2.
        /// </summary>
        public void JoinDuplicateVertices2()
        {
            // normals and textures are not handled (just because we didn't need them so far)
            Hashtable vList = new Hashtable();

            for (int i = 0; i < Faces.Length; i++)
            {
                // Coordinates are rounded to four decimals in the current culture, so points that
                // differ by less than that are joined.
                string vertex = Vertices[Faces[i] * 3].ToString("0.####") + "|" + Vertices[Faces[i] * 3 + 1].ToString("0.####") + "|" + Vertices[Faces[i] * 3 + 2].ToString("0.####");
                if (vList.ContainsKey(vertex))
                    Faces[i] = (int)vList[vertex];
                else
                    vList.Add(vertex, Faces[i]);
            }
        }

        /// <summary>
        /// Removes the duplicate triangles.
        /// </summary>
        public void RemoveDuplicateTriangles()
        {
            // join duplicate vertices
            JoinDuplicateVertices();

            List<int> newFaces = new List<int>();
            List<Triangle> t = new List<Triangle>();
            List<int> duplicatesList = new List<int>();
            for (int i = 0; i < Faces.Length; i += 3)
            {
                // Comparison relies on Triangle.Equals, so rotations such as (a,b,c), (b,c,a) and
                // (c,a,b) count as one triangle, while the reversed order (a,c,b) is kept as a
                // different one. The List.Contains scan makes this quadratic in the face count.
                Triangle tmp = new Triangle(faces[i], faces[i + 1], faces[i + 2]);
                if (!t.Contains(tmp))
                    t.Add(tmp);
                else
                    duplicatesList.Add(i / 3);
            }

            Faces = new int[t.Count * 3];
            for (int i = 0; i < t.Count; i++)
            {
                faces[i * 3] = t[i].V1;
                faces[i * 3 + 1] = t[i].V2;
                faces[i * 3 + 2] = t[i].V3;
            }

            // remove texture coords (if any)
            if (textures != null)
            {
                List<float> newTextureList = new List<float>();
                for (int i = 0; i < textures.Length; i += 6)
                {
                    // Texture coordinates are stored six floats per triangle (three u,v pairs), so
                    // i / 6 is the triangle number that matches the i / 3 index in duplicatesList.
                    // For example, floats 12..17 belong to triangle 2.
                    if (!duplicatesList.Contains(i / 6))
                    {
                        newTextureList.Add(textures[i]);
                        newTextureList.Add(textures[i + 1]);
                        newTextureList.Add(textures[i + 2]);
                        newTextureList.Add(textures[i + 3]);
                        newTextureList.Add(textures[i + 4]);
                        newTextureList.Add(textures[i + 5]);
                    }
                }
                textures = newTextureList.ToArray();
            }
        }

        /// <summary>
        /// Removes the duplicate triangles2.
        /// </summary>
        public void RemoveDuplicateTriangles2()
        {
            // join duplicate vertices
            JoinDuplicateVertices2();

            List<int> newFaces = new List<int>();
            Hashtable t = new Hashtable ();
            Hashtable duplicatedT = new Hashtable ();
            for (int i = 0; i < Faces.Length; i += 3)
            {
			    // The key keeps the index order, so only an exact repeat of (a,b,c) is dropped,
			    // and rotations survive. That is unlike RemoveDuplicateTriangles.
			    string key = faces[i].ToString () + "|" + faces[i + 1].ToString () + "|" + faces[i + 2].ToString ();
                if (!t.ContainsKey (key))
                {
				    t.Add (key, null);
                    newFaces.Add(faces[i]);
                    newFaces.Add(faces[i + 1]);
                    newFaces.Add(faces[i + 2]);
                }
                else 
                    duplicatedT.Add(i / 3, i / 3);
            }
            // Faces and textures are rewritten only when a duplicate was found. Otherwise the
            // arrays are left untouched.
            if (duplicatedT.Count > 0)
            {
                Faces = newFaces.ToArray();

                // remove texture coords (if any)
                if (textures != null)
                {
				    List<float> newTextureList = new List<float>();
				    for (int i = 0; i < textures.Length; i += 6)
				    {
					    // duplicatedT holds triangle numbers (i / 3 of the face offset), so the
					    // texture offset is divided by 6 to land on the same number.
					    if (!duplicatedT.Contains(i/6))
					    {
						    newTextureList.Add(textures[i]);
						    newTextureList.Add(textures[i+1]);
						    newTextureList.Add(textures[i+2]);
						    newTextureList.Add(textures[i+3]);
						    newTextureList.Add(textures[i+4]);
						    newTextureList.Add(textures[i+5]);
					    }
				    }
				    textures = newTextureList.ToArray();
			    }
            }
		}

        /// <summary>
        /// Remove useless vertex (not shared amount faces)
        /// </summary>
        public void RemoveUselessVertex()
        {
            List<float> newVertices = new List<float>();
            List<int> newFaces = new List<int>();
            Dictionary<int, int> joinedVertices = new Dictionary<int, int>();

            // Vertices are renumbered in order of first use by a face, and those never referenced
            // are discarded. For example, faces {5,2,5} with 6 vertices give vertices [v5,v2] and
            // faces {0,1,0}. Normals and textures are not remapped.
            for (int i = 0; i < this.faces.Length; i++)
            {
                if (!joinedVertices.ContainsKey(this.faces[i]))
                {
                    newVertices.Add(this.vertices[this.faces[i] * 3]);
                    newVertices.Add(this.vertices[this.faces[i] * 3 + 1]);
                    newVertices.Add(this.vertices[this.faces[i] * 3 + 2]);

                    // New index is the position of the vertex just appended: Count / 3 - 1.
                    joinedVertices.Add(this.faces[i], newVertices.Count / 3 - 1);
                }
                
                newFaces.Add(joinedVertices[this.faces[i]]);
            }

            this.Vertices = newVertices.ToArray();
            this.Faces = newFaces.ToArray();
        }

        /// <summary>
        /// Flips this instance.
        /// </summary>
        public void Flip()
        {
            // flip faces
            int helper;
            // Swapping the second and third index reverses the winding while the first corner
            // stays in place.
            for (int i = 0; i < faces.Length; i += 3)
            {
                helper = faces[i + 1];
                faces[i + 1] = faces[i + 2];
                faces[i + 2] = helper;
            }

            // flip normals
            if (normals != null)
            {
                for (int i = 0; i < normals.Length; i += 3)
                {
                    normals[i] = -normals[i];
                    normals[i + 1] = -normals[i + 1];
                    normals[i + 2] = -normals[i + 2];
                }
            }

            // flip texture coordinates
            if (textures != null)
            {
                float helper2;
                // The u,v pairs of corners two and three are swapped to stay attached to their
                // vertices after the index swap.
                for (int i = 0; i < textures.Length; i += 6)
                {
                    helper2 = textures[i + 2];
                    textures[i + 2] = textures[i + 4];
                    textures[i + 4] = helper2;
                    helper2 = textures[i + 3];
                    textures[i + 3] = textures[i + 5];
                    textures[i + 5] = helper2;
                }
            }
        }

        /// <summary>
        /// Gets the translation vector.
        /// </summary>
        /// <param name="vertexNormals">The vertex normals.</param>
        /// <param name="layer">The layer.</param>
        /// <returns>the translation vector</returns>
        private float[] GetTranslationVector(float[] vertexNormals, ObjectLayer layer)
        {
            float[] translation = new float[layer.Vertices.Length];

            // This needs Normals to hold one face normal per triangle, with 3 floats at the same
            // offset as the face. It throws if normals are null or shorter than the faces.
            for (int i = 0; i < faces.Length; i += 3)
            {
                float factor;

                // face normal
                float[] n2 = new float[] { layer.Normals[i], layer.Normals[i + 1], layer.Normals[i + 2] };

                // calculate translation factor for each vertex by its normal
                for (int k = 0; k < 3; k++)
                {
                    int index = layer.faces[i + k];
                    // vertex normal
                    float[] n1 = new float[] { vertexNormals[index * 3], vertexNormals[index * 3 + 1], vertexNormals[index * 3 + 2] };

                    // calculate cos alpha - the angle between face normal and vertex normal
                    float cosAlpha = CosAlpha(n1, n2);

                    // translation factor
                    if (Math.Abs(cosAlpha) < 0.1 || float.IsNaN(cosAlpha))
                    {
                        factor = 0.0001f;
                    }
                    else
                        factor = 1 / cosAlpha;

                    // apply transformation
                    translation[index * 3] = n1[0] * factor;
                    translation[index * 3 + 1] = n1[1] * factor;
                    translation[index * 3 + 2] = n1[2] * factor;
                }
            }

            return translation;
        }

        /// <summary>
        /// Merges the specified surface.
        /// </summary>
        /// <param name="layerB">The layer.</param>
        public void Merge(ObjectLayer layerB)
        {
            int v = vertices.Length / 3;

            // merge vertices
            float[] newVertices = new float[vertices.Length + layerB.vertices.Length];
            vertices.CopyTo(newVertices, 0);
            layerB.vertices.CopyTo(newVertices, vertices.Length);
            Vertices = newVertices;

            // merge faces
            int[] newFaces = new int[faces.Length + layerB.faces.Length];
            faces.CopyTo(newFaces, 0);
            for (int i = 0; i < layerB.faces.Length; i++)
                newFaces[i + faces.Length] = layerB.faces[i] + v;
            Faces = newFaces;

            // merge normals
            if ((normals != null) && (layerB.normals != null))
            {
                float[] newNormals = new float[normals.Length + layerB.normals.Length];
                normals.CopyTo(newNormals, 0);
                layerB.normals.CopyTo(newNormals, normals.Length);
                normals = newNormals;
            }
            else
                normals = null;

            // merge textures
            if (textures != null)
            {
                float[] newTextures = new float[textures.Length + (layerB.textures != null ? layerB.textures.Length : layerB.faces.Length * 2)];
                textures.CopyTo(newTextures, 0);
                if (layerB.textures != null)
                    layerB.textures.CopyTo(newTextures, textures.Length);
                Textures = newTextures;
            }
        }

        /// <summary>
        /// Creates the borders.
        /// </summary>
        private void CreateBorders()
        {
            Hashtable edgesHashTable = new Hashtable();

            ArrayList listaErrors = new ArrayList();

            Hashtable arrayTmp = new Hashtable();

            // After Merge the vertex array holds the original followed by the flipped copy of
            // equal size, so n is the number of vertices in one surface.
            int n = Vertices.Length / 2 / 3;

            // check vertices and count neighbours
            for (int i = 0; i < Faces.Length / 2; i += 3)
            {
                CheckAndAddEdge(ref edgesHashTable, Faces[i], Faces[i + 1]);
                CheckAndAddEdge(ref edgesHashTable, Faces[i + 1], Faces[i + 2]); ;
                CheckAndAddEdge(ref edgesHashTable, Faces[i + 2], Faces[i]);
            }

            foreach (DictionaryEntry de in edgesHashTable)
            {
                if ((int)de.Value == 1)
                {
                    // The key is the "v0;v1" text built by CheckAndAddEdge.
                    string[] v = de.Key.ToString().Split(new char[] { ';' });
                    int id0 = int.Parse(v[0]);
                    int id1 = int.Parse(v[1]);


                    // Each boundary edge (id0,id1) gets two triangles joining it to its
                    // counterpart at offset n on the parallel surface. Their winding follows the
                    // reversed edge order.
                    listaErrors.Add(id1);
                    listaErrors.Add(id0);
                    listaErrors.Add(id1 + n);

                    listaErrors.Add(id0 + n);

                    listaErrors.Add(id1 + n);

                    listaErrors.Add(id0);
                }
            }

            int[] newFace = new int[Faces.Length + listaErrors.Count];
            Faces.CopyTo(newFace, 0);
            listaErrors.CopyTo(newFace, Faces.Length);
            this.Faces = newFace;

            float[] normalsHelper = GeomUtils.ComputeFaceNormals(Vertices, (int[])listaErrors.ToArray(typeof(int)), false);

            // The first part is filled by copying Normals. The tail holds the face normals of the
            // new border triangles.
            float[] newNormal = new float[Normals.Length + normalsHelper.Length];
            Normals.CopyTo(newNormal, 0);
            normalsHelper.CopyTo(newNormal, Normals.Length);
            this.Normals = newNormal;

            if (textures != null)
            {
                // Border triangles get all-zero texture coordinates, two floats per added index.
                float[] textureNewHelper = new float[textures.Length + listaErrors.Count * 2];
                textures.CopyTo(textureNewHelper, 0);

                for (int i = textures.Length; i < textureNewHelper.Length; i++)
                {
                    textureNewHelper[i] = 0;
                }

                this.Textures = textureNewHelper;
            }
        }

        /// <summary>
        /// Counts an edge, whatever its direction
        /// </summary>
        private void CheckAndAddEdge(ref Hashtable edges, int v0, int v1)
        {
            // checking key pairs "v0;v1" and "v1;v0"
            string k0 = v0.ToString() + ";" + v1.ToString();
            string k1 = v1.ToString() + ";" + v0.ToString();
            // duplicate edge
            if (edges.Contains(k0))
                edges[k0] = (int)edges[k0] + 1;
            else if (edges.Contains(k1))
                edges[k1] = (int)edges[k1] + 1;
            else
                edges.Add(k0, 1);
        }

        /// <summary>
        /// Cosinus alfa
        /// </summary>
        /// <param name="a">vector A</param>
        /// <param name="b">vector B</param>
        /// <returns>cos of alfa between A e B</returns>
        private float CosAlpha(float[] a, float[] b)
        {
            // A zero-length vector gives NaN, which GetTranslationVector checks for.
            float cosa = IloczynSkalarny(a, b) / (VectorLength(a) * VectorLength(b));
            return cosa;
        }


        /// <summary>
        /// Inner product between two vector
        /// </summary>
        /// <param name="a">vector A</param>
        /// <param name="b">vector B</param>
        /// <returns>inner product value between A and B</returns>
        private float IloczynSkalarny(float[] a, float[] b)
        {
            float ret = 0.0f;

            for (int i = 0; i < a.Length; i++)
                ret += a[i] * b[i];

            return ret;
        }

        /// <summary>
        /// Lenght of a vector
        /// </summary>
        /// <param name="a">vector</param>
        /// <returns>length of vector</returns>
        private float VectorLength(float[] a)
        {
            float ret = 0.0f;

            for (int i = 0; i < a.Length; i++)
                ret += a[i] * a[i];

            return (float)Math.Sqrt(ret);
        }

        /// <summary>
		/// Applica una trasformazione ai vertici ed alle normali
		/// </summary>
		/// <param name="trx">la trasformazione da applicare</param>
		public void TrasformVertices(Matrix4 trx)
        {
            Vector3 v = new Vector3();

            if (vertices != null)
            {
                int len = vertices.Length;
                for (int p = 0; p < len; p += 3)
                {
                    v.x = vertices[p];
                    v.y = vertices[p + 1];
                    v.z = vertices[p + 2];

                    // Normals are handled below with the linear part of trx only.
                    v = trx * v;

                    vertices[p] = v.x;
                    vertices[p + 1] = v.y;
                    vertices[p + 2] = v.z;
                }
            }

            if (normals != null)
            {
                // Images of the axes without translation; normals use their cofactor matrix.
                Vector3 o = trx * Vector3.Zero;
                Vector3 a = trx * new Vector3(1f, 0f, 0f) - o;
                Vector3 b = trx * new Vector3(0f, 1f, 0f) - o;
                Vector3 c = trx * new Vector3(0f, 0f, 1f) - o;
                int len = normals.Length;
                for (int p = 0; p < len; p += 3)
                {
                    v.x = normals[p];
                    v.y = normals[p + 1];
                    v.z = normals[p + 2];

                    float nx = v.x * (b.y * c.z - b.z * c.y) + v.y * (c.y * a.z - c.z * a.y) + v.z * (a.y * b.z - a.z * b.y);
                    float ny = v.x * (b.z * c.x - b.x * c.z) + v.y * (c.z * a.x - c.x * a.z) + v.z * (a.z * b.x - a.x * b.z);
                    float nz = v.x * (b.x * c.y - b.y * c.x) + v.y * (c.x * a.y - c.y * a.x) + v.z * (a.x * b.y - a.y * b.x);
                    float l0 = VectorLength(new float[] { v.x, v.y, v.z });
                    float l1 = VectorLength(new float[] { nx, ny, nz });
                    float f = l1 > 0 ? l0 / l1 : 0f;

                    normals[p] = nx * f;
                    normals[p + 1] = ny * f;
                    normals[p + 2] = nz * f;
                }
            }
        }

        /// <summary>
        /// Resize
        /// </summary>
        /// <param name="scale"></param>
		public void Resize(float scale)
		{
			if (vertices != null)
			{
				int i, len = this.vertices.Length;
				for (i = 0; i < len; i++) this.vertices[i] = (this.vertices[i] * scale);
				// The translation is scaled together with the vertices so that the placed object
				// scales about the same origin.
				if (this.Transform.Translation != Vector3.Zero) this.transform.Translation = (this.Transform.Translation * scale);
				BuildBound();
			}
		}

        
        /// <summary>
        /// Dump all
        /// </summary>
        #region DUMP
        public void DumpAll()
        {
            DumpVertex();
            DumpNormals();
            DumpFaces();
            DumpUV();
        }

        public void DumpVertex()
        {
            slf.ILog l = slf.LogManager.GetLogger("ObjectLayer");
            l.Debug("Dump vertex[" + vertices.Length / 3 + "] for: " + name);
            for (int i = 0; i < vertices.Length; i += 3)
                l.Debug("v" + (i / 3) + " " + vertices[i] + " " + vertices[i + 1] + " " + vertices[i + 2]);
        }

        public void DumpNormals()
        {
            slf.ILog l = slf.LogManager.GetLogger("ObjectLayer");
            if (normals == null)
                return;
            l.Debug("Dump normals[" + normals.Length / 3 + "] for: " + name);
            for (int i = 0; i < normals.Length; i += 3)
                l.Debug("n" + (i / 3) + " " + normals[i] + " " + normals[i + 1] + " " + normals[i + 2]);
        }
        public void DumpFaces()
        {
            slf.ILog l = slf.LogManager.GetLogger("ObjectLayer");
            l.Debug("Dump faces[" + faces.Length / 3 + "] for: " + name);
            for (int i = 0; i < faces.Length; i += 3)
                l.Debug("f" + (i / 3) + " " + faces[i] + " " + faces[i + 1] + " " + faces[i + 2]);
        }

        public void DumpUV()
        {
            slf.ILog l = slf.LogManager.GetLogger("ObjectLayer");
            if (textures == null)
                return;
            l.Debug("Dump UV[" + textures.Length / 2 + "] for: " + name);
            for (int i = 0; i < textures.Length; i += 2)
                l.Debug("uv" + (i / 3) + " " + textures[i] + " " + textures[i + 1]);
        }  
        #endregion
        #endregion
    }

    /// <summary>
    /// Triangle equality accepts the three cyclic rotations of the same index order, so a triangle
    /// and its flipped copy (reversed order) are not equal. Only Equals is overridden, so
    /// List.Contains works but a Triangle must not be used as a hash key without a matching
    /// GetHashCode.
    /// </summary>
    internal class Triangle
    {
        private int v1;

        public int V1
        {
            get { return v1; }
            
        }
        private int v2;

        public int V2
        {
            get { return v2; }
        }

        private int v3;

        public int V3
        {
            get { return v3; }
        }
        public Triangle(int v1, int v2, int v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }

        public override bool Equals(object obj)
        {
            if (obj is Triangle)
            {
                Triangle t = (Triangle)obj;
                if ((t.v1 == v1 && t.v2 == v2 && t.v3 == v3))
                    return true;
                if ((t.v1 == v2 && t.v2 == v3 && t.v3 == v1))
                    return true;
                if ((t.v1 == v3 && t.v2 == v1 && t.v3 == v2))
                    return true;
            }
            return false;
        }
    }
}
