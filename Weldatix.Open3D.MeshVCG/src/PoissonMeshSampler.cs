/*
 * Sets up and runs native Poisson-disk sampling on a Mesh. Poison_setup mirrors the native
 * configuration, with fixed 1000-slot radius, island and probability arrays. SamplePoissonDisk
 * gives each island radius its own pass and runs the other radii together in one pass. It maps set
 * indices back to the caller's radius slots and joins the per-pass dart lists into one.
 * _SamplePoissonDisk sizes the buffers from the mode, calls the native sampler and copies out
 * trimmed results. workThread records the sampling thread so that AbortThread, called from another
 * thread, can keep calling sampler_abort until sampling clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Weldatix.Open3D.MeshVCG
{
    /// <summary>
    /// Field order and types must match the native struct, because it is passed by ref to
    /// sampler_poisson_disk.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Poison_setup
    {
        /// <summary>
        /// Each list array is marshaled inline with exactly this many slots, which is also the cap
        /// enforced by AddRay.
        /// </summary>
        const int MAX_RADIUS = 1000;

        public int seed;
        public Poison_Mode mode;
        public float min_radius;
        public float max_radius;
        public int nb_samples;
        public int useNormalTriangle;

        /// <summary>
        /// Number of slots in use in the four list arrays; slots beyond it are ignored.
        /// </summary>
        public int num_radiusList;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_RADIUS)]
        public float[] min_radiusList;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_RADIUS)]
        public float[] max_radiusList;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_RADIUS)]
        public int[] isIslandList;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_RADIUS)]
        public float[] probList;

        public int montecarlo_rate;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean sub_sampling;
        [MarshalAs(UnmanagedType.I1)]
        public Boolean approx_geodesic_dist;
        [MarshalAs(UnmanagedType.I1)]
        public Boolean refine;
        [MarshalAs(UnmanagedType.I1)]
        public Boolean pointRayMode;

        /// <summary>
        /// A positive radius selects RayRange and anything else selects SampleCount; e.g. (0, 500)
        /// samples 500 points. RaySet is never chosen here, so callers set mode themselves after
        /// adding rays.
        /// </summary>
        public Poison_setup(float radius, int nb_samples)
        {
            if (radius > 0)
                mode = Poison_Mode.RayRange;
            else
                mode = Poison_Mode.SampleCount;
            min_radius = radius;
            max_radius = radius;
            num_radiusList = 0;
            min_radiusList = new float[MAX_RADIUS];
            max_radiusList = new float[MAX_RADIUS];
            isIslandList = new int[MAX_RADIUS];
            probList = new float[MAX_RADIUS];
            this.nb_samples = nb_samples;
            montecarlo_rate = 20;
            sub_sampling = false;
            approx_geodesic_dist = true;
            refine = false;
            useNormalTriangle = 1;
            seed = 999;
            pointRayMode = false;
        }

        /// <summary>
        /// Midpoint of the range; e.g. 2 and 4 give 3.
        /// </summary>
        public float getRadius()
        {
            return min_radius + (max_radius - min_radius) / 2f;
        }

        /// <summary>
        /// Appends at slot num_radiusList and throws once all 1000 slots are used.
        /// </summary>
        public void AddRay(float min_ray, float max_ray, bool is_island, float probability)
        {
            if (num_radiusList == MAX_RADIUS)
                throw new Exception("Can scatter max " + MAX_RADIUS + " Objects");

            this.min_radiusList[num_radiusList] = min_ray;
            this.max_radiusList[num_radiusList] = max_ray;
            this.isIslandList[num_radiusList] = is_island ? 1 : 0;
            this.probList[num_radiusList++] = probability;
        }

        public void ClearRay()
        {
            // Only the count is reset; old slot values remain but are ignored.
            this.num_radiusList = 0;
        }

    }

    public class PoissonMeshSampler : MeshSampler
    {
        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern float sampler_computePoissonDiskRadius(IntPtr meshP, int nb_samp);

        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern int sampler_computePoissonSampleNum(IntPtr meshP, float radius);

        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern float sampler_computeMeshArea(IntPtr meshP);

        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern void sampler_abort(IntPtr meshP);

        /// <summary>
        /// samples_size carries the buffer capacity in and the result count out.
        /// </summary>
        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean sampler_poisson_disk(IntPtr meshP, ref Poison_setup setup, [MarshalAs(UnmanagedType.LPArray)] float[] samples_pos, [MarshalAs(UnmanagedType.LPArray)] float[] samples_nor, [MarshalAs(UnmanagedType.LPArray)] float[] samples_ray, [MarshalAs(UnmanagedType.LPArray)] int[] samples_set_indices, ref int samples_size);

        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean sampler_density_map(IntPtr meshP, [MarshalAs(UnmanagedType.LPArray)] float[] samples_pos, [MarshalAs(UnmanagedType.LPArray)] float[] samples_ray, [MarshalAs(UnmanagedType.LPArray)] float[] samples_density, int points_size);

        public PoissonMeshSampler(Mesh mesh) : base(mesh)
        {

        }

        /// <summary>
        /// Read and written under lock(this); non-null while a sampling run is active.
        /// </summary>
        private System.Threading.Thread workThread = null;
        /// <summary>
        /// −1 marks "not yet computed" for MeshArea; _SamplePoissonDisk overwrites it in RaySet
        /// mode, possibly with mesh.pointArea.
        /// </summary>
        private float meshArea = -1;

        public float MeshArea { get { if (meshArea == -1)meshArea = sampler_computeMeshArea(mesh.NativeClassPtr); return meshArea; } }

        public float ComputePoissonDiskRadius(int nb_samp)
        {
            return sampler_computePoissonDiskRadius(mesh.NativeClassPtr, nb_samp);
        }

        public int ComputePoissonSampleNum(float radius)
        {
            return sampler_computePoissonSampleNum(mesh.NativeClassPtr, (float)radius);
        }

        /// <summary>
        /// Calling this on the sampling thread itself would wait forever, so it throws instead.
        /// Otherwise it calls sampler_abort every 500 ms until the run clears workThread, and
        /// returns at once if nothing is running.
        /// </summary>
        public void AbortThread()
        {
            if (System.Threading.Thread.CurrentThread == workThread)
                throw new Exception("bad work thread");
            while (workThread != null)
            {
                sampler_abort(mesh.NativeClassPtr);
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Poison_setup is a struct, but copying it still shares its arrays with the caller, so the
        /// RaySet branch clones them before rewriting slots.
        /// </summary>
        public Boolean SamplePoissonDisk(Poison_setup setup,
            ref MeshSamplerDartList dartList, int maxLimitPoints)
        {
            try
            {
                lock (this)
                    workThread = System.Threading.Thread.CurrentThread;

                List<MeshSamplerDartList> dartListArray = new List<MeshSamplerDartList>();
                if (setup.mode == Poison_Mode.RaySet)
                {
                    setup.min_radiusList = setup.min_radiusList.ToArray();
                    setup.max_radiusList = setup.max_radiusList.ToArray();
                    setup.isIslandList = setup.isIslandList.ToArray();
                    setup.probList = setup.probList.ToArray();
                    List<float> minRayList2 = new List<float>();
                    List<float> maxRayList2 = new List<float>();
                    List<int> islandList2 = new List<int>();
                    List<float> probList2 = new List<float>();
                    List<int> remapIndices = new List<int>();
                    // Maps a slot index within one native pass to the caller's original radius
                    // index; its 1000 entries match MAX_RADIUS.
                    int[] sampleIndexMap = new int[1000];
                    for (int i = 0; i < setup.num_radiusList; i++)
                    {
                        if (setup.isIslandList[i] != 0)
                        {
                            // custom_setup2 shares the cloned arrays with setup, so slot 0 of
                            // setup is overwritten too. The loop has already read slot 0 before it
                            // reaches any island index.
                            Poison_setup custom_setup2 = setup;
                            custom_setup2.num_radiusList = 1;
                            custom_setup2.isIslandList[0] = 0;
                            custom_setup2.min_radiusList[0] = setup.min_radiusList[i];
                            custom_setup2.max_radiusList[0] = setup.max_radiusList[i];
                            // With a single radius in the pass, that radius takes the whole
                            // probability weight.
                            custom_setup2.probList[0] = 100;
                            sampleIndexMap[0] = i;
                            if (!_SamplePoissonDisk(custom_setup2, dartListArray, maxLimitPoints, sampleIndexMap))
                                return EndWork(false);
                        }
                        else
                        {
                            minRayList2.Add(setup.min_radiusList[i]);
                            maxRayList2.Add(setup.max_radiusList[i]);
                            islandList2.Add(0);
                            remapIndices.Add(i);
                            probList2.Add(setup.probList[i]);
                        }
                    }
                    // Non-island radii are packed into the first slots. E.g. radius 0 as an island
                    // with 1 and 2 normal gives an island pass with map[0]=0, then a joint pass
                    // whose slots 0,1 are radii 1,2 with map [1,2].
                    if (minRayList2.Count > 0)
                    {
                        setup.num_radiusList = minRayList2.Count;
                        float[] temp = minRayList2.ToArray();
                        Array.Copy(temp, 0, setup.min_radiusList, 0, temp.Length);
                        temp = maxRayList2.ToArray();
                        Array.Copy(temp, 0, setup.max_radiusList, 0, temp.Length);
                        temp = probList2.ToArray();
                        Array.Copy(temp, 0, setup.probList, 0, temp.Length);
                        int[] iTemp = islandList2.ToArray();
                        Array.Copy(iTemp, 0, setup.isIslandList, 0, iTemp.Length);
                        iTemp = remapIndices.ToArray();
                        Array.Copy(iTemp, 0, sampleIndexMap, 0, iTemp.Length);
                        if (!_SamplePoissonDisk(setup, dartListArray, maxLimitPoints, sampleIndexMap))
                            return EndWork(false);
                    }
                }
                else if (!_SamplePoissonDisk(setup, dartListArray, maxLimitPoints, null))
                    return EndWork(false);

                // Every per-pass list has all arrays sized to the same length, so summing rays
                // lengths also sizes vertices, normals and set indices.
                int count = 0;
                foreach (var dl in dartListArray)
                    count += dl.rays.Length;
                dartList = new MeshSamplerDartList();
                dartList.vertices = new float[count];
                dartList.normals = new float[count];
                dartList.rays = new float[count];
                dartList.setIndices = new int[count];
                dartList.disabled = new bool[count];
                Array.Clear(dartList.disabled, 0, count);
                dartList.heightFactor = new float[count];
                Array.Clear(dartList.heightFactor, 0, count);
                int offset = 0;
                foreach (var dl in dartListArray)
                {
                    System.Array.Copy(dl.vertices, 0, dartList.vertices, offset, dl.vertices.Length);
                    System.Array.Copy(dl.normals, 0, dartList.normals, offset, dl.normals.Length);
                    System.Array.Copy(dl.rays, 0, dartList.rays, offset, dl.rays.Length);
                    System.Array.Copy(dl.setIndices, 0, dartList.setIndices, offset, dl.setIndices.Length);
                    offset += dl.rays.Length;
                }
                // Clearing workThread ends any AbortThread wait loop.
                lock (this)
                    workThread = null;

                return true;
            }
            catch (System.Exception e)
            {
                // The thread marker is cleared on failure too, so AbortThread does not wait
                // forever.
                lock (this)
                    workThread = null;

                throw e;
            }
        }

        /// <summary>
        /// Clears workThread, which AbortThread waits on, and gives back the result.
        /// </summary>
        private Boolean EndWork(Boolean result)
        {
            lock (this)
                workThread = null;
            return result;
        }

        public Boolean _Sampler_density_map(float[] samples_pos, float[] samples_ray, float[] samples_density, int points_size)
        {
            return sampler_density_map(mesh.NativeClassPtr, samples_pos, samples_ray, samples_density, points_size);
        }

        /// <summary>
        /// Returns false if the native sampler fails; on success it appends exactly one dart list
        /// to dartListArray.
        /// </summary>
        public Boolean _SamplePoissonDisk(Poison_setup _setup, List<MeshSamplerDartList> dartListArray, int maxLimitPoints, int[] sampleIndexMap)
        {
            try
            {
                Poison_setup setup = _setup;
                // Cloning gives this pass its own arrays, so the probList rewrite below does not
                // reach the caller's setup; with num_radiusList 0 no clone is made.
                for (int i = 0; i < _setup.num_radiusList; i++)
                {
                    setup.isIslandList = _setup.isIslandList.ToArray();
                    setup.min_radiusList = _setup.min_radiusList.ToArray();
                    setup.max_radiusList = _setup.max_radiusList.ToArray();
                    setup.probList = _setup.probList.ToArray();
                }
                int numPoints = 0;
                if (setup.mode == Poison_Mode.SampleCount)
                {
                    numPoints = setup.nb_samples;
                }
                else if (setup.mode == Poison_Mode.RaySet)
                {
                    float minRay = 99999;
                    for (int i = 0; i < setup.num_radiusList; i++)
                        if (setup.min_radiusList[i] < minRay) minRay = setup.min_radiusList[i];
                    // The smallest minimum radius sets the point budget, so it must be positive.
                    if (minRay <= 0) throw new Exception("ray cannot be 0");
                    // Point-ray meshes use the grid area from Mesh.ConcatPoints instead of the
                    // native surface area.
                    if (setup.pointRayMode)
                    {
                        this.meshArea = mesh.pointArea;
                    }
                    else
                        this.meshArea = sampler_computeMeshArea(mesh.NativeClassPtr);

                    // Budget is the area divided by the area of the smallest disk, capped at
                    // maxLimitPoints; e.g. area 10 and minRay 0.5 give 10/0.785 → 12.
                    numPoints = (int)(meshArea / (minRay * minRay * Math.PI));
                    numPoints = Math.Min(numPoints, maxLimitPoints);
                    setup.nb_samples = numPoints;
                    //compute probabilities of coverage
                    float[] ratios = new float[setup.num_radiusList];
                    float ratioSum = 0;
                    for (int i = 0; i < setup.num_radiusList; i++)
                    {
                        float ray = setup.min_radiusList[i] + (setup.max_radiusList[i] - setup.min_radiusList[i]) / 2;
                        // Each weight becomes weight × the number of mid-radius disks that fit the
                        // area, at least 1; e.g. weight 50, area 10 and ray 1 give 50×3.18 → 159.
                        setup.probList[i] = Math.Max(1, ((int)(setup.probList[i] * (meshArea / (ray * ray * System.Math.PI)))));
                        ratios[i] = ray / meshArea;
                        ratioSum += ratios[i];
                    }
                    for (int i = 0; i < setup.num_radiusList; i++)
                        ratios[i] = ratios[i] / ratioSum;
                    ratioSum = 0;
                    for (int i = 0; i < setup.num_radiusList; i++)
                    {
                        ratioSum += setup.probList[i];
                    }
                }
                else
                {
                    // RayRange asks the native side for the sample count that matches the midpoint
                    // radius.
                    numPoints = ComputePoissonSampleNum(setup.getRadius());
                    setup.nb_samples = numPoints;
                }

                // Buffers hold three floats per point.
                numPoints = 3 * numPoints;
                var samples_pos = new float[numPoints];
                var samples_nor = new float[numPoints];
                var samples_ray = new float[numPoints];
                var samples_set_indices = new int[numPoints];
                // The buffer length goes in; on return the value is read as a point count, since
                // totalPtr*3 floats are copied.
                int totalPtr = numPoints;
                if (sampler_poisson_disk(mesh.NativeClassPtr, ref setup, samples_pos, samples_nor, samples_ray, samples_set_indices, ref totalPtr))
                {
                    MeshSamplerDartList dartList;
                    dartList = new MeshSamplerDartList();
                    dartList.vertices = new float[totalPtr * 3];
                    dartList.normals = new float[totalPtr * 3];
                    dartList.rays = new float[totalPtr * 3];
                    dartList.setIndices = new int[totalPtr * 3];
                    System.Array.Copy(samples_pos, 0, dartList.vertices, 0, totalPtr * 3);
                    System.Array.Copy(samples_nor, 0, dartList.normals, 0, totalPtr * 3);
                    // SampleCount results get one uniform ray, half the native disk radius for
                    // nb_samples, and set indices stay zero.
                    if (setup.mode == Poison_Mode.SampleCount)
                    {
                        float ray = ComputePoissonDiskRadius(setup.nb_samples) * 0.5f;
                        for (int i = 0; i < dartList.vertices.Length; i++)
                            dartList.rays[i] = ray;
                    }
                    else
                    {
                        System.Array.Copy(samples_ray, 0, dartList.rays, 0, totalPtr * 3);
                        if (sampleIndexMap != null)
                        {
                            // Native set indices are per-pass slots and are remapped to the
                            // caller's radius index; e.g. slot 1 with map [1,2] becomes 2.
                            for (int i = totalPtr * 3, j = 0; j < i; j++)
                                dartList.setIndices[j] = sampleIndexMap[samples_set_indices[j]];
                        }
                        else
                            System.Array.Copy(samples_set_indices, 0, dartList.setIndices, 0, totalPtr * 3);
                    }
                    dartListArray.Add(dartList);
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }

}
