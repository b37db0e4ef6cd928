/*
 * Mirrors an Axiom skeleton, or plain scene nodes, as a tree of wrappers that cache each node's
 * world-space pose, axes and local-to-world matrix. fillStruttura builds the tree from a Bone's
 * children. loadFromBoneTraversal walks the tree parent before child, combining each node's local
 * position and orientation with the parent's cached world pose. The world-space setters work the
 * other way: they turn a world pose into one relative to the parent's cached pose, write it to the
 * Axiom node and reload this subtree. The animation overload resets each bone, samples the clip at
 * a given time and can strip the root bone's horizontal movement and heading.
 */
using System;
using System.Collections.Generic;
using Axiom.Animating;
using Axiom.Core;
using Axiom.Math;

namespace Weldatix.Open3D.Storage
{
    internal class TransformBone
    {
        /// <summary>
        /// Child wrappers, visited in list order after their parent, so each child reads its
        /// parent's freshly computed world pose.
        /// </summary>
        public List<TransformBone> childs = new List<TransformBone>();
        /// <summary>
        /// For a bone wrapper, bone and node point at the same object; for a node wrapper bone is
        /// null, which makes findBone ignore its name.
        /// </summary>
        private Bone bone;
        private Node node;
        public TransformBone parent;
        /// <summary>
        /// Topmost ancestor, filled on the first root() call and reused afterwards.
        /// </summary>
        private TransformBone rootBone;

        /// <summary>
        /// Rotation plus translation built in loadFromBone; it carries no scale.
        /// </summary>
        public Matrix4 localToWorldMatrix;

        /// <summary>
        /// World-space values set by loadFromBone; they are only as current as the last traversal
        /// that reached this node.
        /// </summary>
        public Quaternion rotation;
        public Vector3 position;
        public Vector3 up; // on Y
        public Vector3 right; // on X
        public Vector3 forward;

        /// <summary>
        /// Pose relative to the parent, read from or written to the Axiom node.
        /// </summary>
        public Quaternion localRotation;
        public Vector3 localPosition;
        public Vector3 localScale;

        /// <summary>
        /// Cleared whenever localToWorldMatrix is rebuilt, so getWorldToLocalMatrix inverts the new
        /// matrix on its next use.
        /// </summary>
        private bool inverseValid = false;
        private Matrix4 worldToLocalMatrix;

        public TransformBone(Bone bone)
        {
            this.bone = bone;
            node = bone;
            parent = null;
            rootBone = null;
            inverseValid = false;
        }

        public TransformBone(Node node)
        {
            bone = null;
            this.node = node;
            parent = null;
            rootBone = null;
            inverseValid = false;
        }

        private Bone getBone()
        {
            return bone;
        }

        private TransformBone root()
        {
            // Walks parent links once; later calls return the cached result.
            if (rootBone == null)
            {
                rootBone = this;
                while (rootBone.parent != null) rootBone = rootBone.parent;
            }
            return rootBone;
        }

        private void clearChilds()
        {
            childs.Clear();
        }

        public static Vector3 sym_right = new Vector3(1, 0, 0);
        public static Vector3 sym_one = new Vector3(1, 1, 1);
        public static Vector3 sym_up = new Vector3(0, 1, 0);
        public static Vector3 sym_forward = new Vector3(0, 0, 1);
        public static float lossyScale_z = 1f;
        public static float Infinity = 100000000;

        private Matrix4 getWorldToLocalMatrix()
        {
            if (!inverseValid)
            {
                worldToLocalMatrix = this.localToWorldMatrix.Inverse();
                inverseValid = true;
            }
            return worldToLocalMatrix;
        }

        private Vector3 InverseTransformPoint(Vector3 p)
        {
            Matrix4 m = this.localToWorldMatrix.Inverse();
            return m * p;
        }

        private Vector3 TransformPoint(Vector3 p)
        {
            return this.localToWorldMatrix * p;
        }

        private Vector3 TransformDirection(Vector3 p)
        {
            // Uses only the 3x3 rotation part, so translation is ignored and a direction stays a
            // direction.
            Matrix3 m = this.localToWorldMatrix.GetMatrix3();
            return m * p;
        }

        private void setPosRotW(Vector3 positionW, Quaternion rotationW)
        {
            if (parent != null)
            {
                // Example: a parent at (0,1,0) with no rotation and positionW (2,1,0) gives
                // localPosition (2,0,0); the parent's cached world pose must be current for this
                // to hold.
                localPosition = parent.rotation.Inverse() * (positionW - parent.position);
                localRotation = parent.rotation.Inverse() * rotationW;
            }
            else
            {
                localPosition = positionW;
                localRotation = rotationW;
            }

            if (bone != null)
            {
                bone.Position = localPosition;
                bone.Orientation = localRotation;
                node.NeedUpdate();
            }
            else
            {
                node.Position = localPosition;
                node.Orientation = localRotation;
                node.NeedUpdate();
            }
            // Refreshes the cached world values of this node and all its descendants; ancestors
            // and siblings are not touched.
            loadFromBoneTraversal();
        }

        private void setPositionW(Vector3 positionW)
        {
            if (parent != null)
            {
                localPosition = parent.rotation.Inverse() * (positionW - parent.position);
            }
            else
            {
                localPosition = positionW;
            }

            node.Position = localPosition;
                node.NeedUpdate();

            loadFromBoneTraversal();
        }

        private void setRotationW(Quaternion rotationW)
        {
            if (parent != null)
            {
                localRotation = parent.rotation.Inverse() * rotationW;
            }
            else
            {
                localRotation = rotationW;
            }

            if (bone != null)
            {
                bone.Orientation = localRotation;
                node.NeedUpdate();
            }
            else
            {
                node.Orientation = localRotation;
                node.NeedUpdate();
            }
            loadFromBoneTraversal();
        }

        private void setRotation(Quaternion localRotation)
        {
            localRotation = this.rotation;
            if (bone != null)
            {
                bone.Orientation = localRotation;
                node.NeedUpdate();
            }
            else
            {
                node.Orientation = localRotation;
                node.NeedUpdate();
            }
            loadFromBoneTraversal();
        }

        private void loadFromBone()
        {
            localPosition = node.Position;
            localRotation = node.Orientation;

            Vector3 pp = Vector3.Zero;
            Quaternion rp = Quaternion.Identity;
            if (parent != null)
            {
                pp = parent.position;
                rp = parent.rotation;
            }
            // World pose is the parent's world pose combined with the local pose; with no parent,
            // identity is used, so the local pose is the world pose.
            this.position = pp + rp * localPosition;
            this.rotation = rp * localRotation;

            this.localToWorldMatrix = rotation.ToRotationMatrix();
            this.localToWorldMatrix.Translation = position;
            this.inverseValid = false;

            // Axes are the unit Z, Y and X vectors rotated into world space.
            forward = rotation * TransformBone.sym_forward;
            up = rotation * TransformBone.sym_up;
            right = rotation * TransformBone.sym_right;
        }

        public void loadFromBoneTraversal()
        {
            loadFromBone();

            int n = childs.Count;
            for (int i = 0; i < n; i++)
            {
                childs[i].loadFromBoneTraversal();
            }
        }

        public void loadFromBoneTraversal(Animation clip, float time)
        {
            loadFromBoneTraversal(clip, time, true);
        }

        public void loadFromBoneTraversal(Animation clip, float time, bool clearHip)
        {
            if (bone != null)
            {
                // Reset runs before the track is applied, so a bone with no track in the clip is
                // left in its reset state.
                bone.Reset();
                if (clip.NodeTracks.ContainsKey(bone.Handle))
                {
                    NodeAnimationTrack nodeTrack = clip.NodeTracks[bone.Handle];
                    // Only a bone with no Axiom parent, the skeleton root, gets the handling
                    // below.
                    if (bone.Parent == null)
                    {
                        if (clearHip)
                        {
                            // Orientation after Reset, kept so the final rotation can be rebuilt
                            // on top of it.
                            Quaternion __keepOri = bone.Orientation;

                            nodeTrack.ApplyToNode(bone, time, 1f, false, 1f);
                            // Drops the horizontal translation and keeps only the height.
                            bone.Position = new Vector3(0, bone.Position.y, 0);
                            // The bone's local Z axis, flattened onto the XZ plane, gives its
                            // heading, and q2 is the yaw from +Z to that heading. Example: a root
                            // turned 90 degrees about Y gives bonedir (1,0,0), and q2.Inverse()
                            // cancels that turn before the kept orientation is applied.
                            Vector3 bonedir = bone.Orientation * new Vector3(0, 0, 1);
                            bonedir.y = 0;
                            bonedir.Normalize();
                            Quaternion q2 = new Vector3(0, 0, 1).GetRotationTo(bonedir);

                            Quaternion final = __keepOri * q2.Inverse() * bone.Orientation;
                            bone.Orientation = final;
                        }
                        else
                        {
                            nodeTrack.ApplyToNode(bone, time, 1f, false, 1f);//(Hips has translation)
                        }
                    }
                    else
                        nodeTrack.ApplyToNode(bone, time, 1f, false, 1f);
                }
                // Recomputes world values even when the clip has no track for this bone, because
                // the parent may have moved.
                loadFromBone();
            }

            // Children are visited even under node wrappers, whose own pose is not sampled.
            int n = childs.Count;
            for (int i = 0; i < n; i++)
            {
                childs[i].loadFromBoneTraversal(clip, time, clearHip);
            }
        }

        public static void fillStruttura(Bone bone, TransformBone root)
        {
            // Marks this bone as manually controlled, and through the recursion every descendant
            // too.
            bone.IsManuallyControlled = true;
            foreach (Bone b in bone.Children)
            {
                // Each child Bone gets a wrapper linked both ways before its own subtree is built,
                // depth first.
                TransformBone n = new TransformBone(b);
                n.parent = root;
                root.childs.Add(n);
                fillStruttura(b, n);
            }
        }

        public static TransformBone findBone(string name, TransformBone fromBone)
        {
            // Depth-first pre-order search that returns the first bone wrapper whose name matches
            // exactly, or null. Node wrappers never match, but their children are still searched.
            if (fromBone.getBone() != null)
            {
                if ((fromBone.getBone().Name == name)) return fromBone;
            }
            for (int i = 0; i < fromBone.childs.Count; i++)
            {
                var n = findBone(name, fromBone.childs[i]);
                if (n != null) return n;
            }
            return null;
        }
    }
}
