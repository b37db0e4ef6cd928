/*
 * Stores one triangle mesh as flat arrays: vertices as three floats each, faces as three vertex
 * indices each, optional UVs, normals, cached counts and an axis-aligned bounding box. The array
 * setters keep the counts in step, but bounds are refreshed only by BuildBound, Resize, Add or
 * direct assignment, so code that edits vertex positions has to rebuild them itself. The editing
 * methods rewrite the arrays in place and read the texture array as six floats per triangle, one
 * UV pair per face corner, so each triangle's UVs move with it. Clone copies the arrays while
 * Duplicate shares them. Triangle is a small index triple used by RemoveDuplicateTriangles.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Geometry layer or a mesh of an object
    /// </summary>
    public class ObjectLayer
    {
        /// <summary>
        /// Starts at -1 and is left unchanged by Clear.
        /// </summary>
        private int         id = -1;
        private string      name;
        /// <summary>
        /// Clone and Duplicate hand the same MaterialStorage reference to the new layer.
        /// </summary>
        protected MaterialStorage     material;

        /// <summary>
        /// The Textures setter reads this as (u,v) pairs; Add, Flip, Merge, CreateBorders and the
        /// Remove methods read it as six floats per triangle, one pair per corner in face order.
        /// </summary>
        private float[]     textures;

        private float[]     vertices;
        private float[]     normals;
        /// <summary>
        /// Each entry is a vertex number, so the coordinates of entry k start at
        /// vertices[faces[k]*3].
        /// </summary>
        private int[]       faces;

        // texture mapping indices
        private int[]       txtFaces;
        private int[]       normalFaces;
        
        // textures can be created with scattering darts algorithm, 
        // then we shouldn't save and restore textures, only darts scattering points
        private ScatteringDarts     scattering;
        /// <summary>
        /// EnsureIntegrity sizes this to the face count whenever it is present.
        /// </summary>
        private TxtMapperStorage textureBuilder;

        private Matrix4       transform = Matrix4.Identity;
        
        public bool             readError;
        private bool            modified;

        // computed parameters
        internal int            numVertices;
        internal int            numTextures;
        internal int            numNormals;
        internal int            numFaces;
        
        /// <summary>
        /// Clear sets the minimums to Single.MaxValue and the maximums to Single.MinValue, so the
        /// first Math.Min or Math.Max against any real coordinate takes that coordinate, and an
        /// empty layer reports min greater than max until BuildBound runs.
        /// </summary>
        internal float          minX;
        internal float          minY;
        internal float          minZ;
        internal float          maxX;
        internal float          maxY;
        internal float          maxZ;
        
        // nr of tx per vertex (exp. v/vt, v/vt, v/vt)
        private int             txtPerVertex = 2;
        
        public ObjectLayer()
        {
            this.Clear();
        }

        public ObjectLayer( int numVertices, int numFaces ) 
        {
            this.numVertices = numVertices;
            this.numFaces = numFaces;

            this.Clear();
        }

        public Matrix4 Transform {
            get { return this.transform; }
            set { this.transform = value; }
        }

        public int Id {
            get { return this.id; }
            set { this.id = value; }
        }
        
        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }

         public MaterialStorage Material {
            get { return this.material; }
            set { this.material = value; }
        }

        /// <summary>
        /// Number of vertices
        /// </summary>
        public int NumVertices {
            get { return this.numVertices; }
        }

        /// <summary>
        /// Number of texture points
        /// </summary>
        public int NumTextures {
            get { return this.numTextures; }
        }

        public int TxtPerVertex {
            get { return this.txtPerVertex;}
            set {this.txtPerVertex = value;}
        }
		
		/// <summary>
        /// Number of Normals
        /// </summary>
        public int NumNormals {
            get { return this.numNormals; }
        }
		
		 /// <summary>
        /// Number of faces
        /// </summary>
        public int NumFaces {
            get { return this.numFaces; }
            set { this.numFaces = value; }
        }

        /// <summary>
        /// Minimal X coordinate
        /// </summary>
        public float  MinX {
            get { return this.minX; }
            set {this.minX = value;}
        }

        /// <summary>
        /// Minimal Y coordinate
        /// </summary>
        public float  MinY {
            get { return this.minY; }
            set {this.minY = value;}
        }

        /// <summary>
        /// Minimal Z coordinate
        /// </summary>
        public float  MinZ {
            get { return this.minZ; }
            set {this.minZ = value;}
        }

        /// <summary>
        /// Maximum X coordinate
        /// </summary>
        public float  MaxX {
            get { return this.maxX; }
            set {this.maxX = value;}
        }

        /// <summary>
        /// Maximum Y coordinate
        /// </summary>
        public float  MaxY {
            get { return this.maxY; }
            set {this.maxY = value;}        
        }

        /// <summary>
        /// Maximum Z coordinate
        /// </summary>
        public float  MaxZ {
            get { return this.maxZ; }
            set {this.maxZ = value;}
        }
        
        /// <summary>
        /// Texture coordinates vector. 2 floats per point (x,y)
        /// </summary>
        public float[] Textures {
            get {
                return this.textures;
            }
            set {
                this.textures = value;
                if (value == null) {
                    this.numTextures = 0;
                } else {
                    // Example: 12 floats give 6 UV points, which in the per-corner layout is two
                    // triangles.
                    this.numTextures = this.textures.Length / 2;
                }
            }
        }

        /// <summary>
        /// Array of vertices. Three floats per vertex (x,y,z)
        /// </summary>
        public float[] Vertices {
            get {
                return this.vertices;
            }
            set {
                this.vertices = value;
                // Null is not accepted because Length is read right away; 9 floats give 3
                // vertices. Bounds are not refreshed here.
                this.numVertices = this.vertices.Length / 3;
            }
        }

        /// <summary>
        /// Array of normals. Three floats per normal (x,y,z)
        /// </summary>
        public float[] Normals {
            get {
                return this.normals;
            }
            set {
                this.normals = value;
                // Unlike Vertices and Faces, a null value is accepted and leaves the count at
                // zero.
                numNormals = 0;
                if (value != null) {
                    numNormals = normals.Length / 3;
                }
            }
        }

        /// <summary>
        /// Faces tables. Three integers per face.
        /// </summary>
        public int[] Faces {
            get {
                return this.faces;
            }
            set {
                this.faces = value;
                // Example: 6 indices give 2 triangles. Null is not accepted, because Length is
                // read right away.
                this.numFaces = this.faces.Length / 3;
            }
        }

        /// <summary>
        /// Trangle indices in the array of Texture coordinates. 
        /// </summary>
        public int[] TxtFaces {
            get {
                return this.txtFaces; 
            }
            set {
                this.txtFaces = value;
            }
        }

        /// <summary>
        /// Faces indices NOT provided
        /// </summary>
        public int[] NormalFaces {
            get {
                return this.normalFaces;
            }
            set {
                this.normalFaces = value;
            }
        }

        public ScatteringDarts ScatteringDarts {
            get { return this.scattering; }
            set { this.scattering = value; }
        }

        public TxtMapperStorage TextureBuilder {
            get { return this.textureBuilder; }
            set { this.textureBuilder = value; }
        }

        public bool Modified {
            get { return modified; }
            set { modified = value; }
        }
        
        public void SetTextures( float[] vertexUV, int[] triIndexUV )
        {
			// GeomUtils expands the indexed UVs into an array addressed directly by face corner,
			// so the index table in txtFaces is dropped afterwards.
			this.textures = GeomUtils.ConvertUVToPerTriangles(vertexUV, triIndexUV);
			if (this.textures != null) {
				this.numTextures = textures.Length / 2;
			}
			this.txtFaces = null;
        }

        /// <summary>
        /// Reset parameters of the layer
        /// </summary>
        public virtual void Clear()
        {
            // Only mesh data, counts and bounds are reset; name, id, material, transform,
            // scattering darts, texture builder and normalFaces keep their values.
            this.textures = null;
            this.txtFaces = null;
            this.vertices = null;
            this.normals = null;
            this.faces = null;
            this.numVertices = 0;
            this.numTextures = 0;
            this.numNormals = 0;
            this.numFaces = 0;
            this.minX = this.minY = this.minZ = Single.MaxValue;    
            this.maxX = this.maxY = this.maxZ = Single.MinValue;
        }        

		public ObjectLayer Clone()
		{
			// The new layer starts from Clear, so name, id, scattering darts and texture builder
			// are not carried over, and txtPerVertex is back at its default of 2. Faces and
			// vertices must be non-null because their lengths are read unconditionally.
			ObjectLayer clone = new ObjectLayer();
			clone.minX = this.minX;
			clone.minY = this.minY;
			clone.minZ = this.minZ;
			clone.maxX = this.maxX;
			clone.maxY = this.maxY;
			clone.maxZ = this.maxZ;
			clone.faces = new int[this.faces.Length];
			this.faces.CopyTo(clone.faces, 0);
			// The reference is assigned first so a null source stays null; a non-null source is
			// then replaced by its own copy.
			clone.txtFaces = this.txtFaces;
			if (this.txtFaces != null) {
				clone.txtFaces = new int[this.txtFaces.Length];
				this.txtFaces.CopyTo(clone.txtFaces, 0);
			}
			// Material is shared, not copied.
			clone.material = this.material;
			// With no source normals the clone keeps the null left by Clear.
			if (this.normals != null) {
				clone.normals = new float[this.normals.Length];
				this.normals.CopyTo(clone.normals, 0);
			}
			clone.numFaces = this.numFaces;
			clone.numNormals = this.numNormals;
			clone.numTextures = this.numTextures;
			clone.numVertices = this.numVertices;

			clone.textures = this.textures;
			if (this.textures != null) {
				clone.textures = new float[this.textures.Length];
				this.textures.CopyTo(clone.textures, 0);
			}
			clone.vertices = new float[this.vertices.Length];
			this.vertices.CopyTo(clone.vertices, 0);
			clone.transform = this.transform;
			
			return clone;
		}

		/// <summary>
		/// Generate texture per every triangle
		/// </summary>
		/// <returns>
		/// A <see cref="System.Single"/>
		/// </returns>
        public float[] BuildTriangleUV()
        {
            // All three conditions are required; otherwise null is returned. The result is not
            // stored in the layer.
            if (textures != null && txtFaces != null && txtPerVertex == 2) {
				float[] triTexture = GeomUtils.ConvertUVToPerTriangles(textures, txtFaces);
				return triTexture;
			}
            
            return null;
        }

        /// <summary>
        /// Check whether UV mapped are correct.
        /// If not then they are dropped off
        /// </summary>
        /// <returns></returns>
        public bool VerifyUV()
        {
            // The per-corner layout needs at most two floats per face index, so the limit is
            // faces.Length*2. Example: 2 triangles give 6 indices and a limit of 12 floats, so a
            // 14-float array is dropped and false is returned.
            if (this.textures!=null && textures.Length > faces.Length*2) {
                this.textures = null;
                return false;
            }
            return true;
        }
		
		/// <summary>
		/// Build faces normals based on vector product for every triangle
		/// </summary>
		/// <param name="flipNormals">Flip normals</param>
		public void BuildFaceNormals( bool flipNormals )
		{
			// Replaces the normals array with the GeomUtils result; flipNormals is passed through
			// unchanged.
			this.normals = GeomUtils.ComputeFaceNormals(vertices, faces, flipNormals);
      
		}

		/// <summary>
		/// Check that there are available face normals
		/// </summary>
		/// <returns>True if Normals are available for the triangles</returns>
		public bool VerifyFaceNormals()
		{
			// Only whether GeomUtils returns null matters here; the computed array is discarded.
			float []fn = GeomUtils.ComputeFaceNormals(vertices,faces,false, true);
			if (fn == null)
				return false;
			
			return true;
		}

		/// <summary>
        /// Copies structure, but do not copy content (all data references are shared!!)
        /// </summary>
        /// <returns>Layer containing all variable from the current one</returns>
        public ObjectLayer Duplicate()
        {
            // Arrays are shared, so in-place edits such as Flip, Resize or TrasformVertices on
            // either layer show in both, while assigning a new array through a setter separates
            // them again.
            ObjectLayer layer = new ObjectLayer();
          
            layer.minX = minX;
            layer.minY = minY;
            layer.minZ = minZ;
            layer.maxX = maxX;
            layer.maxY = maxY;
            layer.maxZ = maxZ;
            layer.faces = faces;
            layer.txtFaces = txtFaces;
            layer.material = material;
            layer.normals = normals;
            layer.numFaces = numFaces;
            layer.numNormals = numNormals;
            layer.numTextures = numTextures;
            layer.numVertices = numVertices;
            layer.textures = textures;
            layer.vertices = vertices;
            layer.transform = transform;
            return layer;
        }

        /// <summary>
        /// Addata from other layer
        /// </summary>
        /// <param name="layer">Another layer</param>
        public void Add( ObjectLayer layer )
        {
            // Old lengths come from the counts before they grow at the end of the method, so the
            // offsets below point just past this layer's data.
            int oldVertexLen = this.numVertices*3;
            int oldFacesLen = this.numFaces*3;
            // copy vertices
            float[] newVertices = layer.Vertices;
            // The other layer's Vertices and Faces must be non-null because their lengths are read
            // directly.
            float[] totalVertices = new float[(this.numVertices + layer.NumVertices) * 3];
            
            if (vertices!=null) {
                for(int i=0; i<vertices.Length; ++i)
                    totalVertices[i] = vertices[i];
            }
            for(int i=0; i<newVertices.Length; ++i)
                totalVertices[oldVertexLen+i] = newVertices[i];
            this.vertices = totalVertices;

            // copy faces
            int[] newFaces = layer.Faces;
            int[] totalFaces = new int[(this.numFaces + layer.NumFaces) * 3];
            if (faces!=null) {
                for(int i=0; i<faces.Length; ++i)
                    totalFaces[i] = faces[i];
            }
            for(int i=0; i<newFaces.Length; ++i)
                totalFaces[oldFacesLen+i] = numVertices + newFaces[i];
            this.faces = totalFaces;
            
            // copy texture
            float[] newTexture = layer.Textures;
            // A UV block is built only when either layer has UVs. It holds this layer's corners
            // plus the larger of the other's UV point count and its corner count, two floats each.
            // Example: 2 faces here without UVs and 1 added face with 3 points give (6+3)*2 = 18
            // floats.
            if (this.numTextures + layer.numTextures > 0) {
                float[] totalTexture = new float[(this.numFaces * 3 + Math.Max(layer.numTextures, layer.NumFaces * 3)) * 2];
                // With no UVs of its own, this layer's corners are written as 0 so the added UVs
                // still start at their corner offset.
                if (textures==null) {
                    for(int i=0; i<this.numFaces * 3 * 2; ++i)
                        totalTexture[i] = 0.0f;
                } else {
                    for(int i=0; i<textures.Length; ++i)
                        totalTexture[i] = textures[i];
                }
                // Added UVs start after this layer's per-corner block, numFaces*3 corners of two
                // floats each.
                int tOffs = this.numFaces * 3 * 2;
                if (newTexture != null) {
                    for(int i=0; i<newTexture.Length; ++i)
                        totalTexture[tOffs+i] = newTexture[i];
                }
                this.textures = totalTexture;            
            }
                        
            
            // increase size parameters
            this.numVertices += layer.NumVertices;
            this.numFaces += layer.NumFaces;
            // The UV count is taken from the final array rather than summed, so it matches
            // whatever block was built above.
            this.numTextures = (this.textures == null) ? 0 : this.textures.Length / 2;
            // re-calc bounds
            this.minX = Math.Min(this.minX, layer.minX);
            this.minY = Math.Min(this.minY, layer.minY);
            this.minZ = Math.Min(this.minZ, layer.minZ);
            this.maxX = Math.Max(this.maxX, layer.maxX);
            this.maxY = Math.Max(this.maxY, layer.maxY);
            this.maxZ = Math.Max(this.maxZ, layer.maxZ);
        }
        
        /// <summary>
        /// Update boundary parameters after modification of data
        /// </summary>
        public virtual void BuildBound()
        {
            try {
                // Resetting to the extremes first makes the scan below independent of earlier
                // bounds.
                this.minX = this.minY = this.minZ = Single.MaxValue;
                this.maxX = this.maxY = this.maxZ = Single.MinValue;
                // update bound variables
                if (this.vertices.Length < 3) {
                    this.minX = 0;
                    this.minY = 0;
                    this.minZ = 0;
                    this.maxX = 0;
                    this.maxY = 0;
                    this.maxZ = 0;
                } else {
                    // Example: vertices (1,2,3) and (-1,5,0) give min (-1,2,0) and max (1,5,3).
                    for(int i = 0; i<this.vertices.Length; i+=3) {
                        this.minX = Math.Min(this.minX, this.vertices[i]);
                        this.minY = Math.Min(this.minY, this.vertices[i+1]);
                        this.minZ = Math.Min(this.minZ, this.vertices[i+2]);
                        this.maxX = Math.Max(this.maxX, this.vertices[i]);
                        this.maxY = Math.Max(this.maxY, this.vertices[i+1]);
                        this.maxZ = Math.Max(this.maxZ, this.vertices[i+2]);
                    } // for
                } // if
            } catch(Exception) {
            }
        }

        /// <summary>
        /// Get object boundary
        /// </summary>
        /// <param name="min">Minimum point of the boundary</param>
        /// <param name="max">Maximum point of the boundary</param>
        public void Bound( ref Vector3 min, ref Vector3 max )
        {
            // Copies the cached values only; nothing is recomputed, so they reflect the last
            // BuildBound or Add.
            min.x = this.minX;
            min.y = this.minY;
            min.z = this.minZ;
            max.x = this.maxX;
            max.y = this.maxY;
            max.z = this.maxZ;
        }
        
        
        /// <summary>
        /// Ensure that current layer is in compatibility mode, for instance that
        /// there are enough scattering darts or enough UV mappings
        /// </summary>
        public void EnsureIntegrity()
        {
            // Without a texture builder this does nothing.
            if (textureBuilder != null) {
                textureBuilder.SetCapacity(this.NumFaces);
            }
        }

        /// <summary>
        /// Thickens the surface: a flipped copy is moved one way and this layer the other, the copy
        /// is appended by Merge, and CreateBorders joins open edges with side walls. Normals must
        /// hold one face normal per triangle, because GetTranslationVector and Merge read them.
        /// </summary>
        public void Extrude( float offset )
        {
            // first split evenly by each plane.
            // copy original layer and reverse it
            offset = offset / 2.0f;
            // The copy is taken before any vertex moves so both sides start from the same
            // positions; its flipped winding makes it face the opposite way.
            ObjectLayer layerInv = this.Clone();
            layerInv.Flip();
            // Vertex normals and translation vectors come from the unshifted vertices and serve
            // both layers.
            float[] vertexNormals = GeomUtils.ComputeVertexNormals(Vertices, Faces, false);
            // size and direction of translation for the new layer (use inverted normals)
            float[] transVec = GetTranslationVector(vertexNormals, this);
            // shift by the offset size
            for(int i=0; i<Vertices.Length; i+=3) {
                Vertices[i] += transVec[i] * offset;
                Vertices[i + 1] += transVec[i + 1] * offset;
                Vertices[i + 2] += transVec[i + 2] * offset;
            }
            // apply translation to the copied layerInv
            for(int i=0; i<layerInv.Vertices.Length; i+=3) {
                // The copy moves against the vector, so the two shells end up offset by the full
                // distance along it.
                layerInv.Vertices[i] -= transVec[i] * offset;
                layerInv.Vertices[i + 1] -= transVec[i + 1] * offset;
                layerInv.Vertices[i + 2] -= transVec[i + 2] * offset;
            }
            // Merge appends the copy's vertices after this layer's, which CreateBorders relies on
            // to pair vertex k with vertex k plus half the vertex count.
            Merge(layerInv);
            CreateBorders();
        }
        
        /// <summary>
        /// Returns true at the first triangle whose three corner positions and whose sorted
        /// position key have all been seen before, so triangles with the same corners in any order
        /// match. Positions are compared after multiplying by 1000 and truncating toward zero, so
        /// 0.0011 and 0.0019 both count as 1.
        /// </summary>
        public bool ContainsDuplicateTriangles() {
            Hashtable testHash = new Hashtable();
            Hashtable triangles = new Hashtable();
            for(int i=0; i<faces.Length; i+=3) {
                bool duplicate = true;
                // This numeric key mixes the three scaled coordinates; any collision it allows is
                // settled by the string key below, which keeps each coordinate separate.
                long hash = (int)(vertices[faces[i]*3] * 1000) + ((int)(vertices[faces[i]*3+1]*1000) << 16) + (int)(vertices[faces[i]*3+2] * 1000);
                if (!testHash.Contains(hash)) {
                    testHash.Add(hash, 0);
                    duplicate = false;
                }
                
                hash = (int)(vertices[faces[i+1]*3] * 1000) + ((int)(vertices[faces[i+1]*3+1]*1000) << 16) + (int)(vertices[faces[i+1]*3+2] * 1000);
                if (!testHash.Contains(hash)) {
                    testHash.Add(hash, 0);
                    duplicate = false;
                }
                
                hash = (int)(vertices[faces[i+2]*3] * 1000) + ((int)(vertices[faces[i+2]*3+1]*1000) << 16) + (int)(vertices[faces[i+2]*3+2] * 1000);
                if (!testHash.Contains(hash)) {
                    testHash.Add(hash, 0);
                    duplicate = false;
                }
                
                // triangle: the same three positions, in any order
                string[] keys = new string[] { VertexKey(faces[i]), VertexKey(faces[i+1]), VertexKey(faces[i+2]) };
                // Ordinal sorting makes the key independent of corner order: (a,b,c) and (c,a,b)
                // produce the same string.
                Array.Sort(keys, StringComparer.Ordinal);
                string triangleKey = string.Join(";", keys);
                if (!triangles.Contains(triangleKey)) {
                    triangles.Add(triangleKey, 0);
                    duplicate = false;
                }
                
                if (duplicate) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Key of a vertex position, rounded to thousandths.
        /// </summary>
        private string VertexKey(int index) {
            // Example: (1.2345, -0.5, 2) gives "1234|-500|2000".
            return (int)(vertices[index*3] * 1000) + "|" + (int)(vertices[index*3+1] * 1000) + "|" + (int)(vertices[index*3+2] * 1000);
        }
        
        /// <summary>
        /// Drops triangles with a repeated index or with side lengths where two add up exactly to
        /// the third. Example: (0,0,0), (1,0,0), (2,0,0) has sides 1, 1 and 2 and is removed. The
        /// comparison is exact float equality, so nearly collinear triangles with rounding error
        /// stay.
        /// </summary>
        public void RemoveLinearTriangles() {
            List<int> linearTriangles = new List<int>();
            
            for(int i=0; i<Faces.Length; i+=3) {
                if (faces[i] == faces[i+1] || 
                    faces[i+1] == faces[i+2] || 
                    faces[i+2] == faces[i]) {
                    // Entries are face-array offsets, multiples of 3.
                    linearTriangles.Add(i);
                } else
                {
                    // 2D check
                    Vector3 v1 = new Vector3(vertices[faces[i]*3], vertices[faces[i]*3+1], vertices[faces[i]*3+2]);
                    Vector3 v2 = new Vector3(vertices[faces[i+1]*3], vertices[faces[i+1]*3+1], vertices[faces[i+1]*3+2]);
                    Vector3 v3 = new Vector3(vertices[faces[i+2]*3], vertices[faces[i+2]*3+1], vertices[faces[i+2]*3+2]);
                    
                    float l1 = (v1-v2).Length;
                    float l2 = (v2-v3).Length;
                    float l3 = (v3-v1).Length;
                    
                    if (l1+l2 == l3 || l2+l3 == l1 || l3+l1 == l2) {
                        linearTriangles.Add(i);
                    }
                }
            }
            
            List<int> newFaces = new List<int>();
            
            for(int i=0; i<Faces.Length; i+=3) {
                if (!linearTriangles.Contains(i)) {
                    newFaces.Add(Faces[i]);
                    newFaces.Add(Faces[i+1]);
                    newFaces.Add(Faces[i+2]);
                }
            }
            
            // The Faces setter recomputes the face count.
            Faces = newFaces.ToArray();
            
            if (textures != null) {
                List<float> newTextures = new List<float>();
                for(int i=0; i<textures.Length; i+=6) {
                    // For six-float block i, i/2 is the matching face-array offset (block 6f gives
                    // 3f), so UVs are dropped together with their triangle.
                    if (!linearTriangles.Contains(i/2)) {
                        newTextures.Add(textures[i]);
                        newTextures.Add(textures[i+1]);
                        newTextures.Add(textures[i+2]);
                        newTextures.Add(textures[i+3]);
                        newTextures.Add(textures[i+4]);
                        newTextures.Add(textures[i+5]);
                    }
                }
                textures = newTextures.ToArray();
            }
            
        }
        
        /// <summary>
        /// Walks every face corner; the first corner seen at a position records its index, and
        /// later corners at an equal position, as Vector3Compare orders them, are redirected to it.
        /// Example: if vertices 0 and 5 coincide and 0 appears first, face (5,6,7) becomes (0,6,7).
        /// The vertex array is unchanged, so RemoveUselessVertex can drop the vertices left unused.
        /// </summary>
        public void JoinDuplicateVertices() {
            // find vertices with the same coordinates and join them
            SortedList<Vector3, int> visitedVertices = new SortedList<Vector3, int>(new Vector3Compare());
            
            
            for(int i=0; i<Faces.Length; i++) {
                Vector3 vertex = new Vector3(Vertices[Faces[i]*3], Vertices[Faces[i]*3+1], Vertices[Faces[i]*3+2]);
                if (visitedVertices.ContainsKey(vertex)) {
                    // this vertex was visisted, set it as the index to the new vertex.
                    Faces[i] = visitedVertices[vertex];
                } else {
                    visitedVertices.Add(vertex, Faces[i]);
                }
            }
        }

        public void RemoveDuplicateTriangles() {
            // Joining first lets triangles built from separate but coincident vertices compare
            // equal by index.
            JoinDuplicateVertices();
            
            List<Triangle> visitedTriangles = new List<Triangle>();
            List<int> removedTriangles = new List<int>();
            
            // The first occurrence is kept. Triangle.Equals accepts rotations only, so (a,b,c)
            // matches (b,c,a) but not (a,c,b) with the opposite winding.
            for(int i=0; i<Faces.Length; i+=3) {
                Triangle actual = new Triangle(faces[i], faces[i+1], faces[i+2]);
                if (!visitedTriangles.Contains(actual)) {
                    visitedTriangles.Add(actual);
                } else {
                    // Stores the face number, which is matched against i/6 in the UV loop below.
                    removedTriangles.Add(i/3);
                }
            }
            
            // The setter allocates the array, updates the face count and stores it in faces, which
            // the loop below fills.
            this.Faces = new int[visitedTriangles.Count * 3];
            
            for(int i=0; i<visitedTriangles.Count; i++) {
                faces[i*3] = visitedTriangles[i].V1;
                faces[i*3+1] = visitedTriangles[i].V2;
                faces[i*3+2] = visitedTriangles[i].V3;
            }
            
            if (textures!=null) {
                List<float> newTextures = new List<float>();
                for(int i=0; i<textures.Length; i+=6) {
                    if (!removedTriangles.Contains(i/6)) {
                        newTextures.Add(textures[i]);
                        newTextures.Add(textures[i+1]);
                        newTextures.Add(textures[i+2]);
                        newTextures.Add(textures[i+3]);
                        newTextures.Add(textures[i+4]);
                        newTextures.Add(textures[i+5]);
                    }
                }
                textures = newTextures.ToArray();
            }
        }
        
        /// <summary>
        /// Keeps only the vertices that faces reference, renumbered in order of first use. Example:
        /// faces (4,2,7) turn vertices 4, 2 and 7 into 0, 1 and 2. Normals, UVs and bounds are left
        /// as they are.
        /// </summary>
        public void RemoveUselessVertex() {
            List<float> newVertices = new List<float>();
            List<int> newFaces = new List<int>();
            
            Dictionary<int, int> visitedIndexes = new Dictionary<int, int>();
            
            for(int i=0; i<faces.Length; i++) {
                if (!visitedIndexes.ContainsKey(faces[i])) {
                    newVertices.Add(vertices[faces[i]*3]);
                    newVertices.Add(vertices[faces[i]*3+1]);
                    newVertices.Add(vertices[faces[i]*3+2]);
                    
                    // The new index is the last slot just written: three floats per vertex, minus
                    // one.
                    visitedIndexes.Add(faces[i], newVertices.Count/3 - 1);
                }
                
                newFaces.Add(visitedIndexes[faces[i]]);
            }
            this.Vertices = newVertices.ToArray();
            this.Faces = newFaces.ToArray();

        }

        /// <summary>
        /// Reverses winding by swapping the second and third index, e.g. (0,1,2) becomes (0,2,1).
        /// </summary>
        public void Flip() {
            //invert faces order
            for(int i=0; i<faces.Length; i+=3) {
                int idx = faces[i + 1];
                faces[i + 1] = faces[i + 2];
                faces[i + 2] = idx;
            }
            // invert normals
            if (normals != null) {
                for(int i=0; i<normals.Length; i+=3) {
                    normals[i] = -normals[i];
                    normals[i + 1] = -normals[i + 1];
                    normals[i + 2] = -normals[i + 2];
                }
            }
            // invert textures
            if (textures != null) {
                // The UV pairs of the second and third corner are swapped too, so each UV stays
                // with its vertex after the index swap.
                for(int i=0; i<textures.Length; i+=6) {
                    float tmp = textures[i + 2];
                    textures[i + 2] = textures[i + 4];
                    textures[i + 4] = tmp;
                    tmp = textures[i + 3];
                    textures[i + 3] = textures[i + 5];
                    textures[i + 5] = tmp;
                }
            }
        }

        /// <summary>
        /// For each face corner, scales the vertex normal by 1/cos of its angle to the face normal,
        /// so that the move covers the full offset measured perpendicular to that face. Example:
        /// cos 0.5 gives a factor of 2. Face f's normal is read at Normals[3f]. A vertex shared by
        /// several faces keeps the value from the last face visited, and vertices outside every
        /// face keep a zero vector.
        /// </summary>
        private float[] GetTranslationVector(float[] vertexNormals, ObjectLayer layer) {
            float[] transVec = new float[layer.Vertices.Length];

            for(int i=0; i<faces.Length; i+=3) {
                // faces normals
                float[] fVec = {layer.Normals[i + 0], layer.Normals[i + 1], layer.Normals[i + 2]};
                
                //for all 3 vertices in the face
                for(int k=0; k<3; k++) {
                    int vIdx = layer.faces[i + k];
                    float[] vVec = {vertexNormals[vIdx * 3], vertexNormals[vIdx * 3 + 1], vertexNormals[vIdx * 3 + 2]};
                    // get angle between layers
                    float cos = CosAlpha(vVec, fVec);
                    
                    float toMove = 0;
                    
                    // A near-perpendicular angle or a NaN from a zero-length normal would give a
                    // huge or undefined factor, so a very small factor is used instead.
                    if (Math.Abs(cos) < 0.1 || Single.IsNaN(cos)) {   //p. prostopadle
                        toMove = 0.0001f;
                    } else {
                        toMove = 1 / cos;
					}
                    transVec[vIdx * 3]     = vVec[0] * toMove;
                    transVec[vIdx * 3 + 1] = vVec[1] * toMove;
                    transVec[vIdx * 3 + 2] = vVec[2] * toMove;
                }
            }
            return transVec;
        }

        /// <summary>
        /// Appends layerB's vertices and normals and its faces shifted by this layer's old vertex
        /// count, e.g. with 4 vertices here B's face (0,1,2) becomes (4,5,6). Vertices, faces and
        /// normals must be non-null on both layers. Bounds are not updated.
        /// </summary>
        public void Merge(ObjectLayer layerB) {
            int verticesOffset = vertices.Length / 3;
            
            //kopiowanie wierzcholkow
            float[] NewVer = new float[vertices.Length + layerB.vertices.Length];
            vertices.CopyTo(NewVer, 0);
            layerB.vertices.CopyTo(NewVer, vertices.Length);
            Vertices = NewVer;

            //kopiowanie numerow polaczen wierzcholkow
            int[] NewFaces = new int[faces.Length + layerB.faces.Length];
            faces.CopyTo(NewFaces, 0);
            for(int i=0; i<layerB.faces.Length; i++)
                NewFaces[i + faces.Length] = layerB.faces[i] + verticesOffset;
            Faces = NewFaces;
			
            // copy the normals
            float[] NewNor = new float[normals.Length + layerB.normals.Length];
            normals.CopyTo(NewNor, 0);
            layerB.normals.CopyTo(NewNor, normals.Length);
            normals = NewNor;

            // kopiowanie scianek
            if (textures != null) {
                // UVs are merged only when this layer has them. If layerB has none, it receives a
                // zero block of two floats per face index. If this layer has none, layerB's UVs
                // are not carried over.
                float[] NewTex = new float[textures.Length + (layerB.textures != null ? layerB.textures.Length : layerB.faces.Length * 2)];
                textures.CopyTo(NewTex, 0);
                if (layerB.textures != null)
                    layerB.textures.CopyTo(NewTex, textures.Length);
                Textures = NewTex;
            }
        }

        /// <summary>
        /// Runs on the layout Extrude leaves behind: the first half of faces is the original
        /// surface, and vertex k pairs with vertex k plus half the vertex count. Each edge used by
        /// exactly one triangle of the first half is closed by a quad of two triangles joining it
        /// to its copy. New triangles get computed face normals and zero UVs, and their order
        /// follows the Hashtable enumeration.
        /// </summary>
        private void CreateBorders() {
            int[] newTriangles;
            Hashtable edges = new Hashtable(); 
            ArrayList newTrianglesList = new ArrayList();
            // divide by 2 for normals and by three for copied indices
            int offset = Vertices.Length / 2 / 3;
            
            // Only the original half is scanned; the copy's edges mirror it.
            for(int i=0; i<Faces.Length/2; i+=3) {
                CheckAndAddEdge(ref edges, Faces[i+0], Faces[i+1]);
                CheckAndAddEdge(ref edges, Faces[i+1], Faces[i+2]);
                CheckAndAddEdge(ref edges, Faces[i+2], Faces[i+0]);
            }
            
            foreach (DictionaryEntry pair in edges) {
                // Edges shared by two or more triangles are interior and need no wall.
                if ((int)pair.Value != 1) {
                    continue;
                }
                
                string key = (string)pair.Key;
                string[] values = key.Split(';');
                int v1 = int.Parse(values[0]);
                int v2 = int.Parse(values[1]);
                
                // Example with offset 4: boundary edge "0;1" adds triangles (1,0,5) and (4,5,0).
                newTrianglesList.Add(v2);
                newTrianglesList.Add(v1);
                newTrianglesList.Add(offset+v2);
                
                newTrianglesList.Add(offset+v1);
                newTrianglesList.Add(offset+v2);
                newTrianglesList.Add(v1);
            }
            
            // eg all passed as faces where pointing to the same place in array - this messes computation later
            newTriangles = new int[Faces.Length + newTrianglesList.Count];
            Faces.CopyTo(newTriangles, 0);
            newTrianglesList.CopyTo(newTriangles, Faces.Length);
            this.Faces = newTriangles;

            // calc normals for new triangle
            float[] newNormals = GeomUtils.ComputeFaceNormals(Vertices, (int[])newTrianglesList.ToArray(typeof(int)), false);
            // aggregate FaceNormals
            float[] normals = new float[Normals.Length + newNormals.Length];
            Normals.CopyTo(normals, 0);
            newNormals.CopyTo(normals, Normals.Length);
            Normals = normals;
            
            if (textures != null) {
                // Two UV floats for each added corner, left at zero.
                float[] txts = new float[textures.Length + newTrianglesList.Count*2];
                textures.CopyTo(txts, 0);
                for(int i=textures.Length;i<txts.Length; i++) {
                    txts[i] = 0;
                }
                Textures = txts;
            }
        }
        
        /// <summary>
        /// Counts an edge regardless of direction: a hit under either orientation increments the
        /// stored key, and a new edge is stored under the direction first seen.
        /// </summary>
        private void CheckAndAddEdge(ref Hashtable edges, int v0, int v1) {
            string normalEdge = v0.ToString() + ";" + v1.ToString();
            string oppositeEdge = v1.ToString() + ";" + v0.ToString();
            
            if (edges.Contains(normalEdge)) {
                edges[normalEdge] = (int)edges[normalEdge]+1;
                return;
            }
            
            if (edges.Contains(oppositeEdge)) {
                edges[oppositeEdge] = (int)edges[oppositeEdge]+1;
                return;
            }
            
            edges.Add(normalEdge, 1);
        }

        private float CosAlpha(float[] a, float[] b) {
            // Cosine of the angle between a and b. A zero-length vector gives 0/0, which is NaN,
            // and GetTranslationVector handles that case.
            float cosAlpha = IloczynSkalarny(a, b) / (VectorLength(a) * VectorLength(b));

            return cosAlpha;
        }

        private float IloczynSkalarny(float[] a, float[] b) {
            float wynik = 0;
            
            // Sums the products of matching components over a's length, so b must be at least as
            // long.
            for (int n = 0; n < a.Length; n++) {
                wynik += a[n] * b[n];
            }
            return wynik;
        }

        private float VectorLength(float[] a) {
            float kwadrat = 0;
            for (int n = 0; n < a.Length; n++) {
                kwadrat += a[n] * a[n];
            }
            // Euclidean length, the square root of the summed squares.
            return (float)Math.Sqrt(kwadrat);
        }

        public void TrasformVertices(Matrix4 trx) {
            Vector3 v = new Vector3();
            // update vertexes
            if (vertices != null) {
                for(int i=0, n=vertices.Length; i<n; i+=3) {
                    v.x = vertices[i];
                    v.y = vertices[i+1];
                    v.z = vertices[i+2];
                    // Normals pass through the same matrix as the points, without its translation.
                    // They are not renormalized here, and bounds are not rebuilt.
                    v = trx * v;
                    vertices[i] = v.x;
                    vertices[i+1] = v.y;
                    vertices[i+2] = v.z;
                }
            }
            // update normals
            if (normals != null) {
                // The image of the zero vector is the matrix's translation; subtracting it keeps
                // only the linear part. Example: for a pure translation by (5,0,0), normal (0,0,1)
                // maps to (5,0,1) minus (5,0,0), which is (0,0,1) again.
                Vector3 origin = trx * new Vector3();
                for(int i=0, n=normals.Length; i<n; i+=3) {
                    v.x = normals[i];
                    v.y = normals[i+1];
                    v.z = normals[i+2];
                    v = trx * v - origin;
                    normals[i] = v.x;
                    normals[i+1] = v.y;
                    normals[i+2] = v.z;
                }
            }
        }

        /// <summary>
        /// Scales every coordinate about the origin, e.g. scale 2 turns (1,-3,0.5) into (2,-6,1),
        /// then refreshes bounds. Normals are not touched, and a null vertex array makes the whole
        /// call a no-op.
        /// </summary>
        public void Resize(float scale) {
            if (vertices != null) {
                for(int i=0, n=vertices.Length; i<n; ++i) {
                    vertices[i] = vertices[i] * scale;
                }
                BuildBound();
            }
        }

        /// <summary>
        /// Writes debug lines through the log4net logger named "ObjectLayer". DumpVertex and
        /// DumpFaces need non-null arrays, while DumpNormals and DumpUV return early on null.
        /// </summary>
        public void DumpAll()
        {
            DumpVertex();
            DumpNormals();
            DumpFaces();
            DumpUV();
        }
        
        public void DumpVertex()
        {
            log4net.ILog log = log4net.LogManager.GetLogger("ObjectLayer");
            log.Debug("Dump vertex[" + vertices.Length/3 + "] for: " + name);
            for(int i=0; i<vertices.Length; i+=3)
                log.Debug("v"+(i/3)+" "+vertices[i] +" "+ vertices[i+1] +" "+vertices[i+2]);
        }

        public void DumpNormals()
        {
            log4net.ILog log = log4net.LogManager.GetLogger("ObjectLayer");
            if (normals==null)
                return;
            log.Debug("Dump normals["+normals.Length/3+"] for: " + name);
            for(int i=0; i<normals.Length; i+=3)
                log.Debug("n"+(i/3)+" "+normals[i] +" "+ normals[i+1] +" "+normals[i+2]);
        }

        public void DumpFaces()
        {
            log4net.ILog log = log4net.LogManager.GetLogger("ObjectLayer");
            log.Debug("Dump faces["+faces.Length/3+"] for: " + name);
            for(int i=0; i<faces.Length; i+=3)
                log.Debug("f"+(i/3)+" "+faces[i] +" "+ faces[i+1] +" "+faces[i+2]);
        }

        public void DumpUV()
        {
            log4net.ILog log = log4net.LogManager.GetLogger("ObjectLayer");
            if (textures == null)
                return;
            log.Debug("Dump UV["+textures.Length/2+"] for: " + name);
            for(int i=0; i<textures.Length; i+=2)
                log.Debug("uv"+(i/2)+" "+textures[i] +" "+ textures[i+1]);
        }
    }
    
    /// <summary>
    /// Holds one face's three vertex indices for RemoveDuplicateTriangles, which compares instances
    /// through Equals.
    /// </summary>
    class Triangle {
        private int v1;
        private int v2;
        private int v3;
        
        public int V1 {
            get { return this.v1; }
        }
        
        public int V2 {
            get { return this.v2; }
        }
        
        public int V3 {
            get { return this.v3; }
        }
        
        public Triangle(int v1, int v2, int v3) {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }
        
        public override bool Equals(object obj) {
            
            if (obj is Triangle) {
                Triangle t = (Triangle)obj;
                
                // The three checks accept the three cyclic rotations, so triangles with the same
                // winding match and reversed ones do not.
                if (t.v1 == this.v1 && t.v2 == this.v2 && t.v3 == this.v3)
                    return true;
                if (t.v1 == this.v2 && t.v2 == this.v3 && t.v3 == this.v1)
                    return true;
                if (t.v1 == this.v3 && t.v2 == this.v1 && t.v3 == this.v2)
                    return true;
            }
            return false;
        }
    }
}
