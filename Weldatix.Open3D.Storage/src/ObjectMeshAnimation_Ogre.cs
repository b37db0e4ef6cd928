/*
 * Wraps a skeletal animation clip and its skeleton as an ObjectMeshAnimation. On the first
 * non-head request, it samples the root bone's motion into a hip trajectory of 30 samples per
 * second. The trajectory is built with 30 ticks per second and a duration of anim.Length·30 ticks,
 * so its period equals the clip length in seconds. Apply passes a time and weight straight to the
 * animation.
 */
using System;
using Axiom.Animating;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage {
    public class ObjectMeshAnimation_Ogre : ObjectMeshAnimation {

        static float SAMPLE_SECOND_COUNT = 30;
        static float SAMPLE_TIME = 1 / SAMPLE_SECOND_COUNT;

        Skeleton skeleton;
        Animation anim;

        TransformBone rootBoneTrx;

        float unityScaleFactor;
        public override TimeSpan ClipTime => TimeSpan.FromSeconds(anim.Length);

        public ObjectMeshAnimation_Ogre(ObjectMeshAnimated_Ogre mesh, Skeleton skeleton, Animation anim) {
            this.anim = anim;
            this.skeleton = skeleton;
            unityScaleFactor = mesh.UnityScaleFactor;
            // The tick rate matches SAMPLE_SECOND_COUNT, so trajectory sample i lines up with time
            // i/30.
            hipTrajectory = new ObjectMeshAnimationTrajectory(this, 30, anim.Length * 30);
        }

        public void Reset() {
            var rootBone = skeleton.RootBone;
            rootBone.Reset();
        }

        //spostamento lungo quete traiettorie
        internal ObjectMeshAnimationTrajectory GetHipTrajectory(bool headMode) {
            if (headMode) {
                // Head mode returns the inherited testTrajectory, and hip sampling is skipped.
                return testTrajectory;
            }
            else {
                // The trajectory is sampled only when it is still empty, so the work is done once
                // per animation and cached.
                if (hipTrajectory.hipPosList.Count == 0) {

                    rootBoneTrx = new TransformBone(skeleton.RootBone);
                    TransformBone.fillStruttura(skeleton.RootBone, rootBoneTrx);

                    rootBoneTrx.loadFromBoneTraversal();
                    // For a 2.0 s clip, divt is 60, and the loop below takes 61 samples at 0,
                    // 1/30, … up to exactly 2.0 s.
                    int divt = (int)(anim.Length * SAMPLE_SECOND_COUNT);
                    float dt = anim.Length / divt;
                    float realDt = SAMPLE_TIME;
                    TransformBone trxBone = rootBoneTrx;
                    var axiomBone = skeleton.RootBone;

                    bool loopToStart = false;
                    float curTime;
                    for (int i = 0; i < divt + 1; i++) {

                        curTime = (i == divt) ? anim.Length : i * realDt;
                        // The bone is reset before each sample, so the pose loaded for this time
                        // does not build on the pose from the previous sample.
                        axiomBone.Reset();
                        rootBoneTrx.loadFromBoneTraversal(anim, curTime, loopToStart);

                        // Position is scaled by the mesh's unity scale factor. The rotation is
                        // rebuilt in w, x, y, z order from the bone's components.
                        hipTrajectory.AddPos(
                            new Vector3((float)trxBone.localPosition.x, (float)trxBone.localPosition.y, (float)trxBone.localPosition.z) * unityScaleFactor,
                            new Quaternion((float)trxBone.localRotation.w, (float)trxBone.localRotation.x, (float)trxBone.localRotation.y, (float)trxBone.localRotation.z));

                    }
                }
                return hipTrajectory;
            }
        }

        public void Apply(float[] vertices, float time, float weight) {
                anim.Apply(time, weight, false, 1f);
        }

    }
}
