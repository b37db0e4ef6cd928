/*
 * Reads camera keyframes from a LightWave scene text file and rebuilds vertex normals for triangle
 * meshes. LWScene.Load scans the file line by line and keeps FramesPerSecond and ZoomFactor. In
 * the CameraMotion block it turns each key's time into a frame number and merges every channel's
 * keys at that frame into one LWKeyFrame. NormalSmoother has three builders: one sums face normals
 * per vertex through VNormal chains, one calls GeomUtils.ComputeVertexNormals, and one links the
 * triangle corners at each vertex through GLMnode lists. That last one averages across faces
 * within a smoothing angle and gives each corner an index into a new normal array. All three take
 * flat x, y, z vertex triples and three indices per triangle.
 */
using System;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Single keyframe of lightwave file
    /// </summary>
    public class LWKeyFrame
    {
        public LWKeyFrame(int frameNr)
        {
            this.frameNr = frameNr;
        }
        private int frameNr;

        public int FrameNr
        {
            get { return frameNr; }
            set { frameNr = value; }
        }
        /// <summary>
        /// Internal so that Load can set single components while parsing; the public properties
        /// only return them.
        /// </summary>
        internal Vector3 position = new Vector3();
        internal Vector3 orientation = new Vector3();
        private Vector3 taregt = new Vector3();
        public Vector3 Position
        {
            get { return position; }
        }
        public Vector3 Orientation
        {
            get { return orientation; }
        }
        public Vector3 Taregt
        {
            get { return taregt; }
            set { taregt = value; }
        }
    }
    /// <summary>
    /// Lightwave Screnen
    /// </summary>
    public class LWScene
    {
        /// <summary>
        /// Stays -1 until a FramesPerSecond line is read. Load multiplies key times by it, so that
        /// line must precede CameraMotion; otherwise every frame number comes out negated.
        /// </summary>
        private int framePerSecond = -1;
        private float zoomFactor = 1.0f;
        /// <summary>
        /// Keyed by frame number; each frame has one LWKeyFrame that collects the values of every
        /// channel keyed at that frame.
        /// </summary>
        private Dictionary<int, LWKeyFrame> frameList = new Dictionary<int, LWKeyFrame>();
        /// <summary>
        /// Frame number of keyframes
        /// </summary>
        public List<int> FrameNumberList
        {
            // Builds a new sorted list on each call, so changing it does not affect the scene.
            get { 
                List<int> result = new List<int>(frameList.Keys);
                result.Sort();
                return result;
            }
        }
        public float FocalLength
        {
            // Scales the zoom factor by a fixed 0.012; the default zoom of 1 gives 0.012.
            get { return zoomFactor * 0.012f; }
        }
        public LWScene()
        {
        }
        /// <summary>
        /// Load lws from lightwave scene
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>

        public string Load(string path)
        {
            // Returns null on success and the text of any exception otherwise, so a missing file
            // or bad field comes back as a string instead of being thrown. Values parsed before
            // the failure stay in the scene.
            int errorLine = 0;
            string line;
            string[] exploded;
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
                {
                    // Fields are taken by position after splitting on single spaces, so the
                    // indices below assume exactly one space between tokens.
                    while ((line = ReadLine(sr, out exploded, ref errorLine)) != null)
                    {
                        
                            // FramesPerSecond may appear anywhere in the line, while ZoomFactor
                            // must start it; the first matching branch wins.
                            if (line.Contains("FramesPerSecond"))
                                framePerSecond = int.Parse(exploded[1]);
                            else if (line.StartsWith("ZoomFactor"))
                            {
                                zoomFactor = float.Parse(exploded[1], System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (line.Contains("CameraMotion"))
                            {
                                // The line after CameraMotion holds the channel count in its
                                // second field. Each channel is then two skipped lines, a line
                                // whose third field is the key count, one line per key, and two
                                // closing lines.
                                line = ReadLine(sr, out exploded, ref errorLine);
                                int numInAnim = int.Parse(exploded[1]);
                                for (int i = 0; i < numInAnim; i++)
                                {
                                    // These skips read the reader directly, so they do not advance
                                    // errorLine.
                                    sr.ReadLine();
                                    sr.ReadLine();
                                    line = ReadLine(sr, out exploded, ref errorLine);
                                    int numKey = int.Parse(exploded[2]);
                                    for (int j = 0; j < numKey; j++)
                                    {
                                        line = ReadLine(sr, out exploded, ref errorLine);
                                
                                        // A key line holds the value in its fourth field and the
                                        // time in its fifth. Time times frames per second is
                                        // rounded to a frame: 1.5 at 30 fps gives frame 45.
                                        int frame = (int)Math.Round(framePerSecond * float.Parse(exploded[4], System.Globalization.CultureInfo.InvariantCulture));
                                        // Keys of different channels at the same frame share one
                                        // LWKeyFrame; channels not keyed at that frame keep the
                                        // keyframe's initial values.
                                        if (!frameList.ContainsKey(frame))
                                            frameList.Add(frame, new LWKeyFrame(frame));
                                        LWKeyFrame f = frameList[frame];
                                        float val = float.Parse(exploded[3], System.Globalization.CultureInfo.InvariantCulture);

                                        // Channels 0 to 2 set position x, y, z and channels 3 to 5
                                        // set orientation x, y, z, with position z and orientation
                                        // y negated. Channels beyond 5 are read but set nothing.
                                        switch (i)
                                        {
                                            case 0:
                                                f.position.x = val;
                                                break;
                                            case 1:
                                                f.position.y = val;
                                                break;
                                            case 2:
                                                f.position.z = -val;
                                                break;
                                            case 3:
                                                f.orientation.x = val;
                                                break;
                                            case 4:
                                                f.orientation.y = -val;
                                                break;
                                            case 5:
                                                f.orientation.z = val;
                                                break;
                                        }
                                    }
                                    // finish
                                    sr.ReadLine();
                                    sr.ReadLine();
                                }
                            }

                        }

                    }
                
                
            }
            
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;

        }
        /// <summary>
        /// At end of input it returns null with an empty field array, which ends Load's outer loop.
        /// Inside CameraMotion, the field lookup on that empty array throws instead, and Load
        /// reports it.
        /// </summary>
        private string ReadLine(System.IO.StreamReader sr, out string[] exploded,ref int lineNr)
        {
            lineNr++;
            string res = sr.ReadLine();

            if (res != null)
                exploded = res.Split(' ');
            else
                exploded = new string[0];
            return res;
        }
        /// <summary>
        /// Seek a key frame by number
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public LWKeyFrame GetKeyFrame(int frame)
        {
            // Throws KeyNotFoundException when no key exists at that frame; FrameNumberList gives
            // the valid numbers.
            return frameList[frame];
        }

    }

    
    /// <summary>
    /// One triangle corner in a per-vertex singly linked list built by ComputeSmoothVertexNormals.
    /// index is the triangle and faceIdx its first offset (3 * triangle) into the face and
    /// face-normal arrays. normIdx is the corner's own offset in faces, and count is how many nodes
    /// follow it. average accumulates the summed normal, whose output position is stored in avg.
    /// </summary>
    internal class GLMnode
    {
        public int index;
        public int faceIdx;
        public int normIdx;
        public int vertexIndex;
        public int avg;
        public int count;
        public GLMnode next;
        public bool averaged = true;
        public float[] average = new float[3];

        public GLMnode()
        {
            average[0] = average[1] = average[2] = 0.0f;
        }


    };
    /// <summary>
    /// Chain of normals at one vertex, split by smoothing-group bit masks. A new normal joins the
    /// first node whose mask shares a bit with its own, or starts a new node at the end. An
    /// uninitialized head takes the first normal whatever its mask.
    /// </summary>
    internal class VNormal
    {
        public Vector3 norm;
        private int smooth;
        public VNormal next;
        private bool init;
        public VNormal()
        {
            smooth = 0;
            next = null;
            init = false;
            norm = new Vector3(0, 0, 0);
        }
        public VNormal(Vector3 n, int s)
        {
            next = null;
            init = true;
            norm = n;
            smooth = s;
        }
        /// <summary>
        /// Adding to a matching node sums the vector and merges the masks, so the node then accepts
        /// normals from either group.
        /// </summary>
        public void AddNormal(Vector3 n, int s)
        {
            if ((s & smooth) == 0 && init)
            {
                if (next != null)
                {
                    next.AddNormal(n, s);
                }
                else next = new VNormal(n, s);

            }
            else
            {
                norm += n;
                smooth |= s;
                init = true;
            }

        }
        /// <summary>
        /// Returns the sum of the first node whose mask shares a bit with s, falling back to the
        /// last node when none does.
        /// </summary>
        Vector3 GetNormal(int s)
        {

            if ((smooth & s) != 0 || next == null) return norm;
            else
                return next.GetNormal(s);
        }
        /// <summary>
        /// Folds into this node every later node whose mask overlaps this node's, unlinking them.
        /// It then normalizes and continues down the remaining chain. Folding happens before
        /// normalizing, so the sums add at their raw lengths.
        /// </summary>
        public void Normalize()
        {
            VNormal n = next;
            VNormal prev = this;

            while (n != null)
            {
                if ((n.smooth & smooth) != 0)
                {
                    norm += n.norm;
                    prev.next = n.next;
                    n = prev.next;
                }
                else
                {
                    prev = n;
                    n = n.next;
                }
            }
            norm.Normalize();
            if (next != null)
            {
                next.Normalize();
            }
        }
    }
    /// <summary>
    /// Recompute normal array in a smooth way ( to fix a problem of some formats loaded by assimp )
    /// </summary>
    public class NormalSmoother
    {
        public NormalSmoother()
        {
        }
        /// <summary>
        /// Normalizes in place; a zero vector stays zero instead of being divided by zero.
        /// </summary>
        static void Normalize(float[] v)
        {
            float len = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            if (len != 0.0)
            {
                v[0] /= len;
                v[1] /= len;
                v[2] /= len;
            }
        }
        static float Dot(float[] v1, float[] v2)
        {
            return v1[0] * v2[0] + v1[1] * v2[1] + v1[2] * v2[2];
        }
        /// <summary>
        /// Dot product of the triples starting at offsets v1 and v2 of one flat array; callers pass
        /// 3 * triangle offsets into the face normal array.
        /// </summary>
        static float Dot(float[] normals, int v1, int v2)
        {
            return normals[v1] * normals[v2] + normals[v1 + 1] * normals[v2 + 1] + normals[v1 + 2] * normals[v2 + 2];
        }

        /// <summary>
        /// Returns an angle in radians from the two edges meeting at a corner, using the neighbours
        /// (corner + 1) % 3 and (corner + 2) % 3. If either edge has zero length, it returns that
        /// zero length.
        /// </summary>
        private float FindVertexAngle(float[] vertices, int[] faces, int face, int corner)
        {
            int left = (corner + 1) % 3;
            int right = (corner + 2) % 3;

            Vector3[] av = new Vector3[3];
            int index = faces[face * 3 + 0] * 3;
            av[0] = new Vector3(vertices[index + 0], vertices[index + 1], vertices[index + 2]);

            index = faces[face * 3 + 1] * 3;
            av[1] = new Vector3(vertices[index + 0], vertices[index + 1], vertices[index + 2]);

            index = faces[face * 3 + 2] * 3;
            av[2] = new Vector3(vertices[index + 0], vertices[index + 1], vertices[index + 2]);



            Vector3 e1 = av[left] - av[corner];
            Vector3 e2 = av[corner] - av[right];
            float len = e1.Length;

            float result;
            if (len != 0)
            {
                e1 /= len;
                len = e2.Length;
                if (len != 0)
                {
                    e2 /= len;
                    float x = e1.Dot(e2);
                    // Rounding can push the dot product of unit vectors just outside [-1, 1],
                    // where Math.Acos returns NaN, so it is clamped.
                    if (x > 1.0f)
                        x = 1.0f;
                    if (x < -1.0f)
                        x = -1.0f;

                    result = (float)Math.Acos(x);
                    return result;
                }
            }

            result = len;

            return result;
        }
        /// <summary>
        /// Compute normals, averaging mode fast, with a bit of artefacts
        /// </summary>
        /// <param name="vertices">vertices array</param>
        /// <param name="faceNormals">face normals</param>
        /// <param name="faces">faces</param>
        /// <param name="outNormals">output normals</param>
        /// <param name="outFaceNormals">output faces normals</param>
        /// <param name="angle">smoothing angle in deg ( =0, flat; 180 smooth )</param>
        public static void ComputeSmoothVertexNormals1(float[] vertices, float[] faceNormals, int[] faces, ref float[] outNormals, ref int[] outFaceNormals, float angle)
        {
            // Gives one normal per vertex: each triangle's cross product is summed into its three
            // vertices, and each vertex sum is then normalized. AddNormal always gets mask 1, so
            // every VNormal chain stays a single node.
            int positions = vertices.Length / 3;
            int triangles = faces.Length / 3;
            double cos_angle;

            cos_angle = Math.Cos(angle * Math.PI / 180.0);

            VNormal[] vertexNormals = new VNormal[positions];
            Vector3[] vertexNormals1 = new Vector3[triangles];
            {

                for (int i = 0; i < positions; i++)
                {
                    vertexNormals[i] = new VNormal();

                }

                int offset;
                for (int t = 0, f = 0; t < triangles; ++t, f += 3)
                {
                    offset = faces[f + 0] * 3;
                    Vector3 p0 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    offset = faces[f + 1] * 3;
                    Vector3 p1 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    offset = faces[f + 2] * 3;
                    Vector3 p2 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    Vector3 e0 = p1 - p0;
                    Vector3 e1 = p2 - p1;
                    vertexNormals1[t] = e0.Cross(e1);




                    for (int i = 0; i < 3; ++i)
                    {
                        // Triangles are added before vertexNormals1[t] is normalized, so each
                        // contributes its cross product at full length (twice its area), and
                        // larger triangles weigh more.
                        vertexNormals[faces[f + i]].AddNormal(vertexNormals1[t], 1);
                    }
                    vertexNormals1[t].Normalize();
                }

                for (int i = 0; i < positions; i++)
                {
                    vertexNormals[i].Normalize();
                }

                outNormals = new float[3 * (positions)];
                int normalIdx = 0;
                for (int i = 0, j = 0; i < positions; i++, j += 3)
                {
                    VNormal vn = vertexNormals[i];
                    outNormals[normalIdx] = vn.norm.x;
                    outNormals[normalIdx + 1] = vn.norm.y;
                    outNormals[normalIdx + 2] = vn.norm.z;

                    normalIdx += 3;




                }
                // Normals follow vertex numbering here, so each corner's normal index equals its
                // vertex index and faces is copied unchanged.
                outFaceNormals = new int[triangles * 3];
                for (int i = 0; i < faces.Length; i++)
                {
                    outFaceNormals[i] = faces[i];
                }

            }

        }

        /// <summary>
        /// Compute normals, averaging mode slow
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="faceNormals"></param>
        /// <param name="faces"></param>
        /// <param name="outNormals"></param>
        /// <param name="outFaceNormals"></param>
        /// <param name="angle"></param>
        public static void ComputeSmoothVertexNormals2(float[] vertices, float[] faceNormals, int[] faces, ref float[] outNormals, ref int[] outFaceNormals, float angle)
        {

            int positions = vertices.Length / 3;
            int triangles = faces.Length / 3;
          
            // outFaceNormals is a copy of faces, so each corner reads the returned normal at its
            // own vertex index.
            outNormals = GeomUtils.ComputeVertexNormals(vertices, faces,false);
            outFaceNormals = new int[triangles * 3];
            for (int i = 0; i < faces.Length; i++)
            {
                outFaceNormals[i] = faces[i];
            }
        }        
        /// <summary>
        /// Compute smooth normals
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="faceNormals"></param>
        /// <param name="faces"></param>
        /// <param name="outNormals"></param>
        /// <param name="outFaceNormals"></param>
        /// <param name="angle"></param>
        public static void ComputeSmoothVertexNormals(float[] vertices, float[] faceNormals, int[] faces, ref float[] outNormals, ref int[] outFaceNormals, float angle)
        {
            // Gives each triangle corner its own normal. For each corner it sums the raw face
            // normals of its own triangle and of every other triangle at the same vertex whose
            // input face normal passes the angle test, then normalizes. outFaceNormals parallels
            // faces: the entry for faces[3t + k] is that corner's index into outNormals.
            // faceNormals must hold three floats per triangle, and the angle test assumes they are
            // unit length.
            log4net.ILog log = log4net.LogManager.GetLogger("computesmootvertnormals");
            int positions = vertices.Length / 3;
            int triangles = faces.Length / 3;
            float n;
            // An angle of 30 gives about 0.866. The test below uses the absolute dot product, so
            // nearly opposite face normals also pass.
            float cos_angle = (float)Math.Cos(angle * Math.PI / 180.0);



            // Holds raw, unnormalized cross products per triangle, so larger triangles weigh more
            // in the sums; only the angle test reads faceNormals.
            float[] faceNormalsTemp = new float[faceNormals.Length];
            GLMnode[] node;


            // compute face normals by vertex
            {
                int offset;
                
                for (int i = 0, t = 0; t < triangles; ++t, i += 3)
                {
                    offset = faces[i + 0] * 3;
                    Vector3 p0 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    offset = faces[i + 1] * 3;
                    Vector3 p1 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    offset = faces[i + 2] * 3;
                    Vector3 p2 = new Vector3(vertices[offset + 0], vertices[offset + 1], vertices[offset + 2]);

                    Vector3 e0 = p1 - p0;
                    Vector3 e1 =p2 - p0;
                    Vector3 faceNormal = e0.Cross(e1);
                    faceNormalsTemp[i] = faceNormal.x;
                    faceNormalsTemp[i + 1] = faceNormal.y;
                    faceNormalsTemp[i + 2] = faceNormal.z;
                }
                int dimRes = 0;


                dimRes = triangles * 3;

                // Every corner ends up writing exactly one normal, so 3 * triangles entries
                // suffice; the + 1 adds a spare triple.
                outNormals = new float[3 * (dimRes + 1)];
                
                node = new GLMnode[positions];
                outFaceNormals = new int[triangles * 3];



                for (int i = 0; i < positions; i++)
                {
                    node[i] = null;
                }


                // Each corner is pushed at the head of its vertex's list, and count becomes the
                // old head's count + 1. Example: a vertex shared by triangles 2, 5 and 9 ends with
                // the list 9, 5, 2 and counts 2, 1, 0.
                for (int i = 0, f = 0; i < triangles; i++, f += 3)
                {
                    // add vertex 0
                    GLMnode newNode = new GLMnode();
                    newNode.index = i;
                    newNode.count = 0;
                    newNode.faceIdx = f;
                    newNode.normIdx = f;
                    newNode.vertexIndex = faces[f + 0];
                    if (node[faces[f + 0]] != null)
                        newNode.count = node[faces[f + 0]].count + 1;
                    newNode.next = node[faces[f + 0]];

                    node[faces[f + 0]] = newNode;

                    // add vertex 1
                    newNode = new GLMnode();
                    newNode.index = i;
                    newNode.count = 0;
                    newNode.faceIdx = f;
                    newNode.normIdx = f + 1;
                    newNode.vertexIndex = faces[f + 1];
                    if (node[faces[f + 1]] != null)
                        newNode.count = node[faces[f + 1]].count + 1;

                    newNode.next = node[faces[f + 1]];
                    node[faces[f + 1]] = newNode;
                    // add vertex 2

                    newNode = new GLMnode();
                    newNode.index = i;
                    newNode.count = 0;
                    newNode.faceIdx = f;
                    newNode.normIdx = f + 2;
                    newNode.vertexIndex = faces[f + 2];
                    if (node[faces[f + 2]] != null)
                        newNode.count = node[faces[f + 2]].count + 1;
                    newNode.next = node[faces[f + 2]];
                    node[faces[f + 2]] = newNode;
                }
                // fix long nodes
                List<GLMnode> cutNodes = new List<GLMnode>();
                for(int i=0;i<positions;i++)
                {
                    if (node[i] != null)
                    {
                        // A count over 100 means more than 101 corners. Walking 99 steps from the
                        // head keeps the first 100, which are the most recently added triangles,
                        // and moves the rest to cutNodes.
                        if (node[i].count > 100)
                        {
                            // PROBLEM : limit the count of face near the vertex to 100
                            GLMnode cur = node[i];
                            for (int j = 0; j < 99; j++)
                            {
                                cur = cur.next;
                            }
                            for (GLMnode rest = cur.next; rest != null; rest = rest.next)
                                cutNodes.Add(rest);
                            cur.next = null;
                        }
                        
                    }   
                }
                int normIdx;
                int total = 0;
              
                for (int i = 0; i < positions; i++)
                {
                    GLMnode cur = node[i];

                    if (cur != null)
                    {

                        // First pass: each corner sums its own raw normal and those of the other
                        // corners at this vertex that pass the test. averaged becomes true only
                        // when at least one other corner passes. Such a corner appends its
                        // normalized sum to outNormals and keeps that index in avg.
                        int y = 0;
                        while (cur != null)
                        {
                            y++;
                            GLMnode next = node[i];

                            cur.averaged = false;
                            int z = 0;
                            while (next != null)

                            {
                                if (next != cur)
                                {
                                    n = Math.Abs(Dot(faceNormals, cur.faceIdx, next.faceIdx));

                                    if (n > cos_angle)
                                    {
                                        cur.average[0] += faceNormalsTemp[next.faceIdx];
                                        cur.average[1] += faceNormalsTemp[next.faceIdx + 1];
                                        cur.average[2] += faceNormalsTemp[next.faceIdx + 2];
                                        cur.averaged = true;
                                    }
                                }
                                else
                                {
                                    cur.average[0] += faceNormalsTemp[next.faceIdx];
                                    cur.average[1] += faceNormalsTemp[next.faceIdx + 1];
                                    cur.average[2] += faceNormalsTemp[next.faceIdx + 2];
                                }

                                next = next.next;
                                z++;
                            }
                            if (cur.averaged)
                            {
                                Normalize(cur.average);
                                outNormals[3 * total] = cur.average[0];
                                outNormals[3 * total + 1] = cur.average[1];
                                outNormals[3 * total + 2] = cur.average[2];
                                cur.avg = total;
                                total++;
                            }
                            
                            cur = cur.next;


                        }
                        // Second pass over the same list: averaged corners take their stored
                        // index. Every other corner gets a new entry holding its triangle's input
                        // face normal unchanged, not its own normalized cross product.
                        cur = node[i];

                        offset = 0;

                        int z1 = 0;
                        while (cur != null)
                        {
                            if (cur.averaged)
                            {                                
                                outFaceNormals[cur.normIdx] = cur.avg;
                            }
                            else
                            {
                                
                                outNormals[total * 3] = faceNormals[cur.faceIdx];
                                outNormals[total * 3 + 1] = faceNormals[cur.faceIdx + 1];
                                outNormals[total * 3 + 2] = faceNormals[cur.faceIdx + 2];

                                
                                outFaceNormals[cur.normIdx] = total;
                                total++;
                            }
                            cur = cur.next;             
                            z1++;
                        }


                    }
                }
              
                // Corners cut from long lists get their input face normal, like unaveraged ones.
                foreach (GLMnode rest in cutNodes)
                {
                    outNormals[total * 3] = faceNormals[rest.faceIdx];
                    outNormals[total * 3 + 1] = faceNormals[rest.faceIdx + 1];
                    outNormals[total * 3 + 2] = faceNormals[rest.faceIdx + 2];
                    outFaceNormals[rest.normIdx] = total;
                    total++;
                }

                // total now holds one entry per corner; the normals are copied into an array sized
                // 3 * (total + 1), keeping the same spare triple.
                dimRes = total;


                float []temp = outNormals;
                outNormals = new float[3 * (dimRes + 1)];

                for (int i = 0; i < total; i++)
                {
                    outNormals[i * 3] = temp[i * 3];
                    outNormals[i * 3 + 1] = temp[i * 3 + 1];
                    outNormals[i * 3 + 2] = temp[i * 3 + 2];
                }
            }
        }
    }
}
