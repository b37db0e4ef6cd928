/*
 * Maps the sampled hip path of one animation clip between clip time, travelled distance and hip
 * position. Callers fill it with AddPos in time order, one sample per tick, and the first query
 * builds the lookup tables through BuildInfo. BuildInfo adds up the distance travelled along
 * ObjectMeshAnimation.synolinDir into posToDistanceMap, writes the sample times into posToTimeMap,
 * and buckets the distances by whole units in distanceIntToPosMap. Each query then finds the first
 * sample at or past its input and interpolates linearly from the sample before it. Loop mode folds
 * inputs longer than one clip back into a single period.
 */
using log4net;
using System;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage {
    public class ObjectMeshAnimationTrajectory : IObjectMeshAnimationTrajectory {
        private static ILog log = LogManager.GetLogger("ObjectMeshAnimationTrajectory");

        private ObjectMeshAnimation anim;
        private double ticksPerSecond;
        private double durationInTicks;

        /// <summary>
        /// Clip length in seconds. With 30 ticks per second and 60 ticks, this gives 2 s.
        /// </summary>
        public double PeriodTime => durationInTicks / ticksPerSecond;
        public double ClipDistance => clipDistance;

        public List<Vector3> hipPosList = new List<Vector3>();
        public List<Quaternion> hipRotList = new List<Quaternion>();

        float[] posToTimeMap;
        float[] posToDistanceMap = null;

        float clipDistance;
        int[] distanceIntToPosMap;

        public ObjectMeshAnimationTrajectory(ObjectMeshAnimation anim, double ticksPerSecond, double durationInTicks) {
            this.ticksPerSecond = ticksPerSecond;
            this.durationInTicks = durationInTicks;
            this.anim = anim;
        }

        public void AddPos(Vector3 pos, Quaternion rot) {
            hipPosList.Add(pos);
            hipRotList.Add(rot);
        }

        public void Clear() {
            hipPosList.Clear();
            hipRotList.Clear();
        }

        //posizione -> time
        public void BuildInfo() {
            // Only motion along this axis counts, and each step's absolute value is added, so a
            // step backwards still increases the distance.
            Vector3 movingDir = ObjectMeshAnimation.synolinDir;

            float dtTime = (float)(1.0 / ticksPerSecond);
            posToDistanceMap = new float[hipPosList.Count];
            posToTimeMap = new float[hipPosList.Count];
            float dist = 0;
            Vector3 movingPos = hipPosList[0];
            posToDistanceMap[0] = 0;

            for (int i = 1; i < hipPosList.Count; i++) {
                Vector3 delta = hipPosList[i] - movingPos;
                movingPos = hipPosList[i];
                float c = Math.Abs(delta.Dot(movingDir));

                dist += c;
                posToDistanceMap[i] = dist;
                // Sample i sits at i/ticksPerSecond. Entry 0 keeps the array default of 0.
                posToTimeMap[i] = i * dtTime;
            }

            clipDistance = dist;
            // With a travelled distance of 2.5 this makes 3 buckets. The reverse loop lets lower
            // indices overwrite higher ones, so each bucket keeps the first sample whose distance
            // rounds down to it. For distances [0, 0.6, 1.5, 2.5] the buckets become [0, 2, 3]. A
            // bucket that no sample reaches keeps index 0.
            distanceIntToPosMap = new int[(int)(dist + 1)];
            for (int i = posToDistanceMap.Length - 1; i >= 0; i--) {
                distanceIntToPosMap[(int)posToDistanceMap[i]] = i;
            }

        }

        //trova il tempo per di una certa posizione nella traiettoria
        public float GetClipTimeFromDistance(float distance, bool loopMode) {
            if (posToDistanceMap == null) BuildInfo();

            if (loopMode) {
                // This wraps the distance into one clip: 3.0 with a clip distance of 2.5 becomes
                // 0.5. Requiring both values to be positive keeps the loop finite.
                while (distance > clipDistance && distance > 0 && clipDistance > 0)
                    distance -= clipDistance;
            }

            // The bucket for the truncated distance gives a starting sample near the target. The
            // while loop then moves forward to the first sample that is not short of it.
            int p = distanceIntToPosMap[Math.Max(0, Math.Min((int)distance, distanceIntToPosMap.Length - 1))];
            while (p < posToDistanceMap.Length - 1 && posToDistanceMap[p] < distance)
                p++;

            float postime = posToTimeMap[p];
            float posdist = posToDistanceMap[p];

            if (p > 0 ) {

                // Fraction of the way between samples p-1 and p. With the distances above, 1.2
                // gives p = 2 and k = 0.6/0.9 ≈ 0.667, so at 30 ticks per second the time is 1/30
                // + 0.667·(1/30) ≈ 0.056 s.
                float k = (distance - posToDistanceMap[p-1])/(posToDistanceMap[p] - posToDistanceMap[p-1]);
                postime = posToTimeMap[p-1] + k * (posToTimeMap[p] - posToTimeMap[p - 1]);
                posdist = posToDistanceMap[p - 1] + k * (posToDistanceMap[p] - posToDistanceMap[p - 1]);
            }
            log.Debug("POS= " + p.ToString() + " DIST= " + posdist.ToString() + " TIME= " + postime.ToString());

            return postime;
        }


        public float GetClipDistanceFromTime(float clipTime, bool loopMode) {
            if (posToDistanceMap == null) BuildInfo();

            int perioddist = 0;
            if (loopMode) {
                // At 2.5 s with a 1 s period, two whole periods are counted and 0.5 s is left. The
                // two periods are added back as 2·clipDistance at the end.
                perioddist = (int)(clipTime / PeriodTime);
                clipTime %= (float)PeriodTime;
            }

            int p = 0;
            // Linear search from the start, because there is no time-based index. It stops at the
            // last sample when the time is beyond the clip.
            while (p < posToTimeMap.Length - 1 && posToTimeMap[p] < clipTime)
                p++;

            float postime = posToTimeMap[p];
            float posdist = posToDistanceMap[p];

            if (p > 0) {

                float k = (clipTime - posToTimeMap[p - 1]) / (posToTimeMap[p] - posToTimeMap[p - 1]);
                postime = posToTimeMap[p - 1] + k * (posToTimeMap[p] - posToTimeMap[p - 1]);
                posdist = posToDistanceMap[p - 1] + k * (posToDistanceMap[p] - posToDistanceMap[p - 1]);
            }

            // The interpolated distance inside the period plus the full distance of each completed
            // period.
            return posdist + perioddist * clipDistance;
        }

        public Vector3 GetHipPosAtTime(float clipTime, bool loopMode) {
            if (posToDistanceMap == null) BuildInfo();

            int perioddist = 0;
            if (loopMode) {
                perioddist = (int)(clipTime / PeriodTime);
                clipTime %= (float)PeriodTime;
            }

            int p = 0;
            while (p < posToTimeMap.Length - 1 && posToTimeMap[p] < clipTime)
                p++;

            Vector3 pos = Vector3.Zero;
            // The hip position is interpolated between the two surrounding samples. A time at or
            // before the first sample returns that sample. The number of completed periods is
            // worked out but not used for the position.
            if (p > 0) {

                float k = (clipTime - posToTimeMap[p - 1]) / (posToTimeMap[p] - posToTimeMap[p - 1]);
                pos = (hipPosList[p - 1] + (hipPosList[p] - hipPosList[p - 1]) * k);
            } else
                pos = hipPosList[0];
            return pos;
        }
    }
}
