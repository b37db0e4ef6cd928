/*
 * Rescales each triangle's UVs so that, within each UV island, UV area matches surface area. Build
 * runs a fixed sequence: group triangles by shared UV corners, flatten the links between group
 * ids, relabel triangles, total the mesh and UV area per group while skipping outliers, then scale
 * the group's UVs by the square root of the area ratio. faces holds three vertex indices per
 * triangle into verts (x,y,z each); txt holds six floats per triangle, one u,v pair per corner.
 * The result is read through NormalizedTxt.
 */
namespace Weldatix.Open3D.Storage
{
    using System;
    using System.Collections.Generic;

    using Weldatix.Mathematics;
    using Weldatix.Open3D.MathLib;
    using Weldatix.Time;

    using log4net;
    public class UvUnwrapper
    {
        protected static log4net.ILog log = LogManager.GetLogger("UvUnwrapper");
        private string layerName;
        private int[] faces;
        private float[] txt;
        private float[] verts;

        /// <summary>
        /// Maps a rounded UV key to the group id it was first given.
        /// </summary>
        Dictionary<string, int> uvToGroupMap = new Dictionary<string, int>();
        /// <summary>
        /// Merge links: a group id maps to a lower id it was merged into, and following the links
        /// ends at a root id.
        /// </summary>
        Dictionary<int, int> groupToMerge = new Dictionary<int, int>();
        int nextGroupId = 0;

        protected int[] triangleGroup;
        float[] surfacePerGroup;
        float[] uvSurfacePerGroup;
        float[] normalizedTxt;
        public float[] NormalizedTxt { get { return normalizedTxt; } }

        public int GroupCount { get { return nextGroupId + 1; } }

        public bool BuildDoneSucessfuly { get { return buildDoneSucessfuly; } }
        protected bool clearAfterBuild = true;
        bool buildDoneSucessfuly = false;

        public UvUnwrapper(string layerName, float[] verts, int[] faces, float[] txt)
        {
            this.layerName = layerName;
            this.verts = verts;
            this.faces = faces;
            this.txt = txt;
        }

        public bool Build()
        {
            try
            {
                DateTime startTime = DateTime.Now;
                TimeMeasurementHelper timeMeasurementHelper = new TimeMeasurementHelper();
                timeMeasurementHelper.ShowDebugMessages = false;
                timeMeasurementHelper.CollectSumarizedStats = true;
                // The steps depend on this order: links must be flattened before triangles are
                // relabelled, and the area totals must exist before scaling.
                timeMeasurementHelper.Start("FindTriangleGroups", false);
                FindTriangleGroups();
                timeMeasurementHelper.End("FindTriangleGroups");
                timeMeasurementHelper.Start("RemoveGroupChains", false);
                RemoveGroupChains();
                timeMeasurementHelper.End("RemoveGroupChains");
                timeMeasurementHelper.Start("UpdateGroupIds", false);
                UpdateGroupIds();
                timeMeasurementHelper.End("UpdateGroupIds");
                timeMeasurementHelper.Start("ComputeGroupStats", false);
                ComputeGroupStats();
                timeMeasurementHelper.End("ComputeGroupStats");
                timeMeasurementHelper.Start("GetTotalSurfaceArea", false);
                GetTotalSurfaceArea();
                timeMeasurementHelper.End("GetTotalSurfaceArea");
                timeMeasurementHelper.Start("NormalizeUvToMeters", false);
                NormalizeUvToMeters();
                timeMeasurementHelper.End("NormalizeUvToMeters");
                // Clean also empties the lookup maps, so a later Build starts without old keys;
                // with clearAfterBuild off, the maps keep their contents.
                if (clearAfterBuild)
                    Clean();
                log.Debug("UV unwrap time for layer: " + layerName + (DateTime.Now - startTime).ToString());
                Console.WriteLine(timeMeasurementHelper.DumpTimesToString());
                buildDoneSucessfuly = true;
            }
            catch (Exception e)
            {
                // On any exception the original txt array becomes NormalizedTxt, Build returns
                // false and BuildDoneSucessfuly stays false.
                log.Error("Error during texture rescale for layer: " + layerName + ": " + e.ToString());
                normalizedTxt = txt; // revert to original uv
                return false;
            }

            return true;
        }

        /// <summary>
        /// Divide triangles based on UV islands
        /// </summary>
        void FindTriangleGroups()
        {
            nextGroupId = 0;
            triangleGroup = new int[faces.Length / 3];
            int g0 = -1;
            int g1 = -1;
            int g2 = -1;
            for (int triangleIdx = 0; triangleIdx < faces.Length / 3; triangleIdx++)
            {
                g2 = g1 = g0 = -1;
                // Triangles join one group when any of their corner UV keys match, so islands come
                // from shared UV coordinates, not shared vertices.
                string uvKey0 = GetUvKey(triangleIdx * 6);
                string uvKey1 = GetUvKey(triangleIdx * 6 + 2);
                string uvKey2 = GetUvKey(triangleIdx * 6 + 4);

                // The chosen id is the lowest among the corners' groups, using a group's recorded
                // merge target in its place when one exists; if no corner is known, a new group is
                // created. Example: corners in groups 5 and 2 with no links pick 2, and 5 is then
                // linked to 2.
                int mergeGroupId = -1;

                if (uvToGroupMap.ContainsKey(uvKey0))
                    g0 = uvToGroupMap[uvKey0];
                if (uvToGroupMap.ContainsKey(uvKey1))
                    g1 = uvToGroupMap[uvKey1];
                if (uvToGroupMap.ContainsKey(uvKey2))
                    g2 = uvToGroupMap[uvKey2];

                if (g0 != -1)
                {
                    if (groupToMerge.ContainsKey(g0))
                    {
                        if (groupToMerge[g0] < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = groupToMerge[g0];
                    }
                    else
                    {
                        if (g0 < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = g0;
                    }
                }

                if (g1 != -1)
                {
                    if (groupToMerge.ContainsKey(g1))
                    {
                        if (groupToMerge[g1] < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = groupToMerge[g1];
                    }
                    else
                    {
                        if (g1 < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = g1;
                    }
                }

                if (g2 != -1)
                {
                    if (groupToMerge.ContainsKey(g2))
                    {
                        if (groupToMerge[g2] < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = groupToMerge[g2];
                    }
                    else
                    {
                        if (g2 < mergeGroupId || mergeGroupId == -1)
                            mergeGroupId = g2;
                    }
                }

                if (mergeGroupId == -1)
                {
                    mergeGroupId = nextGroupId;
                    nextGroupId++;
                }
                else
                {
                    if (g0 != -1 && g0 != mergeGroupId)
                        MergeGroups(g0, mergeGroupId);
                    if (g1 != -1 && g1 != mergeGroupId)
                        MergeGroups(g1, mergeGroupId);
                    if (g2 != -1 && g2 != mergeGroupId)
                        MergeGroups(g2, mergeGroupId);
                }

                // Only unseen keys are added, and a key repeated within one triangle is added
                // once, because Dictionary.Add throws on a duplicate key.
                if (g0 == -1)
                    uvToGroupMap.Add(uvKey0, mergeGroupId);
                if (g1 == -1 && uvKey0 != uvKey1)
                    uvToGroupMap.Add(uvKey1, mergeGroupId);
                if (g2 == -1 && uvKey2 != uvKey0 && uvKey2 != uvKey1)
                    uvToGroupMap.Add(uvKey2, mergeGroupId);

                triangleGroup[triangleIdx] = mergeGroupId;
            }
        }

        /// <summary>
        /// Follows both ids to their roots and links the higher root under the lower one, so every
        /// link points to a lower id and chains cannot loop; equal roots need no link.
        /// </summary>
        private void MergeGroups(int a, int b)
        {
            while (groupToMerge.ContainsKey(a))
                a = groupToMerge[a];
            while (groupToMerge.ContainsKey(b))
                b = groupToMerge[b];
            if (a < b)
                groupToMerge[b] = a;
            else if (b < a)
                groupToMerge[a] = b;
        }

        private string GetUvKey(int uvIdx)
        {
            float u = txt[uvIdx];
            float v = txt[uvIdx + 1];
            // The UV pair is rounded to five decimals and joined with an underscore, so corners
            // that differ only past that precision share a key; the number format follows the
            // current culture.
            return u.ToString("0.#####") + "_" + v.ToString("0.#####"); ;
        }

        /// <summary>
        /// Points each id straight at its root so UpdateGroupIds needs one lookup. Example: 7-&gt;4
        /// and 4-&gt;1 become 7-&gt;1. Id 0 is skipped because links only point to lower ids, so 0
        /// is never linked.
        /// </summary>
        void RemoveGroupChains()
        {
            for (int i = 1; i < nextGroupId; i++)
            {
                int mergeTo = i;
                while (groupToMerge.ContainsKey(mergeTo))
                    mergeTo = groupToMerge[mergeTo];
                if (mergeTo != i)
                    groupToMerge[i] = mergeTo;
            }
        }

        void UpdateGroupIds()
        {
            for (int triangleIdx = 0; triangleIdx < faces.Length / 3; triangleIdx++)
            {
                int currentGroupId = triangleGroup[triangleIdx];
                // Ids with no entry are roots and keep their value.
                if (groupToMerge.ContainsKey(currentGroupId))
                {
                    currentGroupId = groupToMerge[currentGroupId];
                    triangleGroup[triangleIdx] = currentGroupId;
                }
            }
        }

        void ComputeGroupStats()
        {
            surfacePerGroup = new float[GroupCount];
            uvSurfacePerGroup = new float[GroupCount];

            bool clearOutliers = true;


            float[] relationPerGroup = new float[GroupCount];
            float[] surfaceproUv = new float[faces.Length / 3];

            // First pass finds the median ratio of mesh area to UV area per group, taking the
            // upper middle element for even counts; triangles with zero area are left out.
            if (clearOutliers)
            {
                DateTime t = DateTime.Now;
                List<float>[] rList = new List<float>[GroupCount];
                for (int triangleIdx = 0; triangleIdx < faces.Length / 3; triangleIdx++)
                {
                    int group = triangleGroup[triangleIdx];
                    float areaTriangle = AreaOfTriangle(triangleIdx);
                    float uvAreaTriangle = UvAreaOfTriangle(triangleIdx);
                    if ((uvAreaTriangle == 0) || areaTriangle == 0)
                        continue;

                    float relation = (float)(areaTriangle / uvAreaTriangle);
                    if (rList[group] == null)
                        rList[group] = new List<float>();
                    rList[group].Add(relation);
                }

                for (int i = 0; i < rList.Length; i++)
                    if (rList[i] != null && rList[i].Count > 0)
                    {
                        rList[i].Sort();
                        // Example: ratios 1, 4, 5, 9 give index 4 / 2 = 2, which is 5.
                        relationPerGroup[i] = rList[i][rList[i].Count / 2];
                    }
                log.Debug("Cean up time: " + (DateTime.Now - t).ToString());
            }

            int outliersCount = 0;
            for (int triangleIdx = 0; triangleIdx < faces.Length / 3; triangleIdx++)
            {
                int groupId = triangleGroup[triangleIdx];
                float groupRelation = relationPerGroup[groupId];
                float areaTriangle = AreaOfTriangle(triangleIdx);
                float uvAreaTriangle = UvAreaOfTriangle(triangleIdx);

                if (uvAreaTriangle == 0 || areaTriangle == 0 || !MathHelper.VerrifyFloats(new float[] { uvAreaTriangle, areaTriangle }))
                    continue;

                float relation = (float)(areaTriangle / uvAreaTriangle);
                // A triangle whose ratio is more than ten times above or below its group median
                // counts as an outlier and is left out of the totals. Example: a median of 4
                // rejects ratios above 40 or below 0.4. A group with no valid triangles has a
                // median of 0 and gets no filtering.
                if (groupRelation != 0 && (relation > groupRelation * 10 || relation < groupRelation / 10))
                {
                    outliersCount++;
                    continue;
                }

                surfacePerGroup[groupId] += areaTriangle;
                uvSurfacePerGroup[groupId] += uvAreaTriangle;
            }
        }

        void GetTotalSurfaceArea()
        {
            float totalSurfaceArea = 0;
            foreach (float f in surfacePerGroup)
                totalSurfaceArea += f;
        }

        public float AreaOfTriangle(int triangelIdx)
        {
            float d1 = DistanceBetween(faces[triangelIdx * 3], faces[triangelIdx * 3 + 1]);
            float d2 = DistanceBetween(faces[triangelIdx * 3 + 1], faces[triangelIdx * 3 + 2]);
            float d3 = DistanceBetween(faces[triangelIdx * 3 + 2], faces[triangelIdx * 3]);
            float s = (d1 + d2 + d3) / 2;
            // Heron's formula on the three edge lengths. Example: sides 3, 4 and 5 give s = 6 and
            // sqrt(6 * 3 * 2 * 1) = 6.
            float A = (float)Math.Sqrt(s * (s - d1) * (s - d2) * (s - d3));
            return A;
        }

        /// <summary>
        /// v1 and v2 are vertex indices, and each vertex takes three consecutive floats in verts.
        /// </summary>
        public float DistanceBetween(int v1, int v2)
        {
            return (float)Math.Sqrt((verts[v1 * 3] - verts[v2 * 3]) * (verts[v1 * 3] - verts[v2 * 3]) +
               (verts[v1 * 3 + 1] - verts[v2 * 3 + 1]) * (verts[v1 * 3 + 1] - verts[v2 * 3 + 1]) +
               (verts[v1 * 3 + 2] - verts[v2 * 3 + 2]) * (verts[v1 * 3 + 2] - verts[v2 * 3 + 2]));
        }

        public float UvAreaOfTriangle(int triangelIdx)
        {
            float x1 = txt[triangelIdx * 6];
            float y1 = txt[triangelIdx * 6 + 1];
            float x2 = txt[triangelIdx * 6 + 2];
            float y2 = txt[triangelIdx * 6 + 3];
            float x3 = txt[triangelIdx * 6 + 4];
            float y3 = txt[triangelIdx * 6 + 5];

            // Shoelace formula on the triangle's three UV corners. Example: (0,0), (1,0) and (0,1)
            // give 0.5.
            float A = 0.5f * Math.Abs(x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2));
            return A;
        }

        void NormalizeUvToMeters()
        {
            float[] groupRation = new float[GroupCount];
            for (int groupIdx = 0; groupIdx < GroupCount; groupIdx++)
            {
                if (surfacePerGroup[groupIdx] != 0 && uvSurfacePerGroup[groupIdx] != 0
                    && MathHelper.VerrifyFloats(new float[] { surfacePerGroup[groupIdx], uvSurfacePerGroup[groupIdx] }))
                    groupRation[groupIdx] = (float)Math.Sqrt(surfacePerGroup[groupIdx] / uvSurfacePerGroup[groupIdx]);
                else
                    groupRation[groupIdx] = 1;
            }

            normalizedTxt = new float[txt.Length];
            for (int triangelIdx = 0; triangelIdx < faces.Length / 3; triangelIdx++)
            {
                int groupIdx = triangleGroup[triangelIdx];
                for (int i = 0; i < 6; i++)
                {
                    // u and v get the same factor, so each island keeps its shape.
                    normalizedTxt[(triangelIdx) * 6 + i] = groupRation[groupIdx] * txt[(triangelIdx) * 6 + i];
                }
            }
        }

        /// <summary>
        /// normalizedTxt and nextGroupId are kept, so NormalizedTxt and GroupCount can still be
        /// read after cleanup.
        /// </summary>
        private void Clean()
        {
            uvToGroupMap.Clear();
            groupToMerge.Clear();
            triangleGroup = null;
            surfacePerGroup = null;
            uvSurfacePerGroup = null;
        }
    }
}
