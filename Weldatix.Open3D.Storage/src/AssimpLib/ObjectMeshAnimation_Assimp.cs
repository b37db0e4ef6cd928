/*
 * Wraps one Assimp animation. The constructor links each channel to a scene node by name, picks as
 * hip the channel whose position keys stray farthest from their first key, and collects the hip
 * node's subtree into nodeList with parallel matrix lists. SetBoneNodesAtTick interpolates every
 * channel at a tick and writes the pose into the scene nodes' Transform; Apply turns that pose
 * into per-node matrices, and GetHipTrajectory samples it into trajectories. EvalReferenceAxis
 * uses the hip trajectory to set the local-to-world offset and rotation. Poses live in the shared
 * scene nodes, so each call overwrites the pose left by the last.
 */
using Assimp;
using System;
using System.Collections.Generic;
using log4net;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	public class ObjectMeshAnimation_Assimp : ObjectMeshAnimation
	{
		/// <summary>
		/// Set by GetHipTrajectory in non-head mode.
		/// </summary>
		public Node? trajectoryNode = null;

		/// <summary>
		/// The hip fields are chosen once in the constructor; hipChannelIdx indexes
		/// anim.NodeAnimationChannels.
		/// </summary>
		public NodeAnimationChannel? hipChannel = null;
		public int hipChannelIdx = -1;
		public Node? hipNode = null;
		static ILog log = LogManager.GetLogger("AnimationMeshInfo");
		static public float evalDistance = 0.5f;

		/// <summary>
		/// Duration in seconds; for example 60 ticks at 30 ticks per second gives 2 seconds.
		/// </summary>
		public override TimeSpan ClipTime => TimeSpan.FromSeconds(anim.DurationInTicks / anim.TicksPerSecond);

		/// <summary>
		/// One entry per channel, in the order of anim.NodeAnimationChannels; null where no scene
		/// node has the channel's name, and such channels are skipped when posing.
		/// </summary>
		public List<Node?> ch_to_node = new List<Node?>();

		/// <summary>
		/// These four lists run in parallel: index i always refers to nodeList[i]. AddNodes fills
		/// them and Apply rewrites the matrices.
		/// </summary>
		public List<Node> nodeList = new List<Node>();
		public List<Matrix4x4> nodeMatrices = new List<Matrix4x4>();
		public List<Matrix4x4> nodeNormalMatrices = new List<Matrix4x4>();
		public List<Weldatix.Open3D.MathLib.Matrix4> _nodeMatrices = new List<Weldatix.Open3D.MathLib.Matrix4>();

		private Scene scene;

		/// <summary>
		/// Time of the last Apply; the constructor sets -1 so a first call at time 0 is not
		/// skipped.
		/// </summary>
		private float lastTime = 0;


		/// <summary>
		/// Logs the node tree with four spaces of indent per depth level, plus the mesh count for
		/// nodes that hold meshes.
		/// </summary>
		void NodeInfo(Scene scene, Node node, int depth)
		{
			string spaces = new string(' ', depth * 4);
			log.Debug(spaces + node.Name);
			if (node.MeshCount > 0)
			{
				log.Debug(spaces + "MESH " + node.MeshCount);
			}
			for (int i = 0; i < node.ChildCount; i++) NodeInfo(scene, node.Children[i], depth + 1);
		}
		/// <summary>
		/// Adds the node and its subtree in pre-order, with a blank matrix slot in each parallel
		/// list so Apply can assign by index.
		/// </summary>
		void AddNodes(Scene scene, Node node)
		{
			nodeList.Add(node);
			nodeNormalMatrices.Add(new Matrix4x4());
			nodeMatrices.Add(new Matrix4x4());
            _nodeMatrices.Add(new Weldatix.Open3D.MathLib.Matrix4());
			for (int i = 0; i < node.ChildCount; i++) AddNodes(scene, node.Children[i]);
        }
        public Animation anim;


        /// <summary>
        /// Expects mesh.scene to be set already, since channels are matched against its node tree.
        /// </summary>
        public ObjectMeshAnimation_Assimp(ObjectMeshAnimated_Assimp mesh, int idx, Animation anim, bool fromImport)
        {
            this.index = idx;
			this.anim = anim;
            this.name = anim.Name;
			this.scene = mesh.scene;

            int numAnimations = anim.NodeAnimationChannelCount;
            lastTime = -1;

            hipTrajectory = new ObjectMeshAnimationTrajectory(this, anim.TicksPerSecond, anim.DurationInTicks);
            testTrajectory = new ObjectMeshAnimationTrajectory(this, anim.TicksPerSecond, anim.DurationInTicks);

			for (int i = 0; i < anim.NodeAnimationChannelCount; i++)
			{
				NodeAnimationChannel channel = anim.NodeAnimationChannels[i];
                Node? node = FindNodeRecursivelyByName(mesh.scene.RootNode, channel.NodeName);

                ch_to_node.Add(node);
            }

            // Compared values are squared distances from a channel's first position key; keys at
            // (0,0,0), (3,4,0) and (1,0,0) give pathLen 25.
            float maxPath = 0;
            for (int i = 0; i < numAnimations; i++)
            {
                NodeAnimationChannel channel = anim.NodeAnimationChannels[i];
                Node? node = FindNodeRecursivelyByName(mesh.scene.RootNode, channel.NodeName);

                float pathLen = 0;
                // A channel with no position keys keeps pathLen 0.
                if (channel.PositionKeyCount > 0)
                {
                    var ref0 = channel.PositionKeys[0].Value;
                    for (int j = 1; j < channel.PositionKeyCount; j++)
                    {
                        float lengthSquared = (channel.PositionKeys[j].Value - ref0).LengthSquared();
                        pathLen = Math.Max(lengthSquared, pathLen);
                    }
                }
                // The comparison is strict, so on a tie the first channel wins. If no channel
                // moves, the first channel that drives a scene node is taken.
                if (pathLen > maxPath || hipNode == null)
                {
                    maxPath = pathLen;
                    hipNode = node;
                    hipChannel = channel;
                    hipChannelIdx = i;
                }
            }
            // Only the hip node and its descendants enter nodeList, so nodes above the hip never
            // get matrices from Apply.
            AddNodes(mesh.scene, hipNode);

            NodeInfo(mesh.scene, mesh.scene.RootNode, 0);

            log.Debug("HIP: " + hipChannelIdx + " " + hipNode.Name + " DIST: " + maxPath);

            // Imported animations compute their reference axis here; otherwise the owner can copy
            // loaded values in afterwards.
            if (fromImport) EvalReferenceAxis();
        }

		/// <summary>
		/// Builds a trajectory once and caches it: while its list is non-empty the cached one is
		/// returned as is. Each sample poses the scene at one hip position key time, so the
		/// trajectory holds one entry per hip key. referenceNode is only passed on to
		/// SetBoneNodesAtTick.
		/// </summary>
		internal ObjectMeshAnimationTrajectory GetHipTrajectory(Assimp.Node referenceNode, bool headMode)
		{
			if (headMode)
			{
                // headMode samples the world transform of the head node in the hip subtree.
                if (testTrajectory.hipPosList.Count == 0)
                {
                    // The head is the first node in nodeList, in pre-order, whose lower-case name
                    // contains "head"; with none found, the trajectory stays empty.
                    int headIndex = -1;
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        Node node = nodeList[i];
                        if (node.Name.ToLower().Contains("head"))
                        {
                            headIndex = i;
                            break;
                        }
                    }
                    if (headIndex != -1)
                    {
                        Vector3D assimpPos;
                        Quaternion assimpRotation = new Quaternion(1, 0, 0, 0);
                        
                        for (int j = 0; j < hipChannel.PositionKeyCount; j++)
                        {
                            double timePos = hipChannel.PositionKeys[j].Time;

                            SetBoneNodesAtTick(timePos, referenceNode, false);

                            // Compute the global transformation matrix of the head node by walking up the ancestor nodes
                            Assimp.Matrix4x4 globalTransformation = Assimp.Matrix4x4.Identity;
                            Node ancestor = nodeList[headIndex];
                            while (ancestor != null)
                            {
                                Matrix4x4 asTransform = ancestor.Transform;
                                // Collects the node's transform and those of all its ancestors up
                                // to the root, giving the node's world transform in the posed
                                // scene.
                                globalTransformation *= ancestor.Transform;
                                ancestor = ancestor.Parent;
                            }
                            // Scale is dropped; only rotation and translation are kept in the
                            // sample.
                            globalTransformation.DecomposeNoScaling(out assimpRotation, out assimpPos);
                            testTrajectory.AddPos(AssimpIOUtils.assimpToMath(assimpPos), AssimpIOUtils.assimpToMath(assimpRotation));
                        }
                    }
                }
                return testTrajectory;
			}
			else
			{
                if (hipTrajectory.hipPosList.Count == 0)
                {
                    // Looks for the last node in nodeList whose parent is not in nodeList. As
                    // AddNodes puts each descendant after its parent, only the hip node at index 0
                    // can qualify, and only when it has a parent; with a root hip the fallback
                    // below picks the hip node, so both paths give the hip node.
                    int trajNodeIdx = -1;
                    Vector3D assimpPos;
                    Quaternion assimpRotation;
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        Node node = nodeList[i];
                        if (node.Parent != null)
                        {
                            int parIdx = -1;
                            for (int j = 0; j < nodeList.Count; j++)
                            {
                                if (nodeList[j] == node.Parent) parIdx = j;
                            }
                            if ((parIdx == -1))
                            {
                                trajNodeIdx = i;
                            }
                        }
                    }
                    if (trajNodeIdx == -1)
                    {
                        log.Info("Cannot find trajectory, assume trajectoryNode = hipNode");
                        trajectoryNode = hipNode;
                    }
                    else
                        trajectoryNode = nodeList[trajNodeIdx];

                    log.Info("Trajectory node: " + trajectoryNode.Name);

                    assimpRotation = new Quaternion(1, 0, 0, 0);

                    for (int i = 0; i < hipChannel.PositionKeyCount; i++)
                    {
                        double timePos = hipChannel.PositionKeys[i].Time;

                        SetBoneNodesAtTick(timePos, referenceNode, false);

                        // Compute the global transformation matrix of the trajectory node by walking up the ancestor nodes
                        Assimp.Matrix4x4 globalTransformation = Assimp.Matrix4x4.Identity;
                        Node ancestor = trajectoryNode;
                        while (ancestor != null)
                        {
                            Matrix4x4 asTransform = ancestor.Transform;
                            globalTransformation *= ancestor.Transform;
                            ancestor = ancestor.Parent;
                        }
                        globalTransformation.DecomposeNoScaling(out assimpRotation, out assimpPos);
                        hipTrajectory.AddPos(AssimpIOUtils.assimpToMath(assimpPos), AssimpIOUtils.assimpToMath(assimpRotation));
                    }
                }
                return hipTrajectory;
            }
		}

		/// <summary>
		/// Converts seconds to ticks; e.g. 2.5 s at 30 ticks per second is 75 ticks. In loop mode
		/// the tick wraps by the duration, so 75 with a duration of 60 becomes 15.
		/// </summary>
		public void SetBoneNodesAtTime(float clipTime, bool resetMoveAxe)
		{
			double tickTime = clipTime * anim.TicksPerSecond;

			if (!LoopMode)
			{
				tickTime = Math.Min(tickTime, anim.DurationInTicks * anim.TicksPerSecond);
			} else
			{
				double localDuration = anim.DurationInTicks;

				tickTime =  tickTime % localDuration;
            }

			SetBoneNodesAtTick(tickTime, hipNode, resetMoveAxe);
		}

		/// <summary>
		/// For each channel with a scene node, finds the first key j from 1 whose time is at least
		/// tickTime and blends keys j-1 and j: position and scaling linearly, rotation by slerp. A
		/// tick past the last key holds the last value, and a channel with one key uses it. With
		/// keys at ticks 10 and 20 and tickTime 14, t is 0.4.
		/// </summary>
		public void SetBoneNodesAtTick(double tickTime, Node referenceNode, bool resetMoveAxe)
		{
			int numAnimations = anim.NodeAnimationChannelCount;

            Vector3D localToWorldPos_ass = AssimpIOUtils.mathToAssimp(localToWorldPos);
            Quaternion localToWorldRot_ass = AssimpIOUtils.mathToAssimp(localToWorldRot);

			localToWorldRot_ass = new Quaternion(1, 0, 0, 0);
			localToWorldPos_ass = new Vector3D(0, 0, 0);

			Assimp.Matrix3x3 rotMatrix = localToWorldRot_ass.GetMatrix();

            for (int i = 0; i < numAnimations; i++)
			{
				NodeAnimationChannel channel = anim.NodeAnimationChannels[i];
				Node? node = ch_to_node[i];

				if (node!=null)
				{
					Vector3D assPos = new Vector3D(9999, 9999, 9999);
					Vector3D scaling = new Vector3D();
					Quaternion rotation = new Quaternion();
					rotation.Z = rotation.Y = rotation.X = 0;
                    rotation.W = 1;

                    if (channel.PositionKeyCount > 1)
                    {
                        int j = 1;
                        for (; j < channel.PositionKeyCount; j++)
                            if (channel.PositionKeys[j].Time >= tickTime)
                            {
                                // t is not clamped, so a tick earlier than the first key gives t
                                // below 0.
                                float t = (float)((tickTime - channel.PositionKeys[j - 1].Time) / (channel.PositionKeys[j].Time - channel.PositionKeys[j - 1].Time));
                                assPos = channel.PositionKeys[j - 1].Value + (channel.PositionKeys[j].Value - channel.PositionKeys[j - 1].Value) * t;
                                break;
                            }
                        if (j == channel.PositionKeyCount)
                        {
                            assPos = channel.PositionKeys[channel.PositionKeyCount - 1].Value;
                        }
                    }
                    else assPos = channel.PositionKeys[0].Value;
                    if (channel.RotationKeyCount > 1)
                    {
                        int j = 1;
                        for (; j < channel.RotationKeyCount; j++)
                            if (channel.RotationKeys[j].Time >= tickTime)
                            {
                                float t = (float)((tickTime - channel.RotationKeys[j - 1].Time) / (channel.RotationKeys[j].Time - channel.RotationKeys[j - 1].Time));
                                rotation = Quaternion.Slerp(channel.RotationKeys[j - 1].Value, channel.RotationKeys[j].Value, t);
                                break;
                            }
                        if (j == channel.RotationKeyCount)
                        {
                            rotation = channel.RotationKeys[channel.RotationKeyCount - 1].Value;
                        }
                    }
                    else rotation = channel.RotationKeys[0].Value;
                    if (channel.ScalingKeyCount > 1)
                    {
                        int j = 1;
                        for (; j < channel.ScalingKeyCount; j++)
                            if (channel.ScalingKeys[j].Time >= tickTime)
                            {
                                float t = (float)((tickTime - channel.ScalingKeys[j - 1].Time) / (channel.ScalingKeys[j].Time - channel.ScalingKeys[j - 1].Time));
                                scaling = channel.ScalingKeys[j - 1].Value + (channel.ScalingKeys[j].Value - channel.ScalingKeys[j - 1].Value) * t;
                                break;
                            }
                        if (j == channel.ScalingKeyCount)
                        {
                            scaling = channel.ScalingKeys[channel.ScalingKeyCount - 1].Value;
                        }
                    }
                    else scaling = channel.ScalingKeys[0].Value;

                    Assimp.Matrix4x4 normalTransform;

                    // The node's transform becomes the rotation with the position placed in the
                    // fourth column (A4, B4, C4); this replaces the node's previous Transform in
                    // the shared scene.
                    normalTransform = rotation.GetMatrix();
                    normalTransform.A4 = assPos.X;
                    normalTransform.B4 = assPos.Y;
                    normalTransform.C4 = assPos.Z;
					node.Transform = normalTransform;
                }
            }
		}

        /// <summary>
        /// Snaps a direction to its largest axis and returns the quarter or half turn that brings
        /// that axis, with its sign, onto +z. Ties fall to later axes: (1,1,0) counts as y.
        /// </summary>
        private Weldatix.Open3D.MathLib.Quaternion GetRotation(Weldatix.Open3D.MathLib.Vector3 dir)
        {
            Weldatix.Open3D.MathLib.Quaternion rot;
            if (Math.Abs(dir.x) > Math.Abs(dir.y) && Math.Abs(dir.x) > Math.Abs(dir.z))
            {
                dir = new Weldatix.Open3D.MathLib.Vector3(Math.Sign(dir.x), 0, 0);
                if (dir.x > 0) rot = Weldatix.Open3D.MathLib.Quaternion.FromAngleAxis(-MathF.PI / 2, new Weldatix.Open3D.MathLib.Vector3(0, 1, 0));
                else
                    rot = Weldatix.Open3D.MathLib.Quaternion.FromAngleAxis(MathF.PI / 2, new Weldatix.Open3D.MathLib.Vector3(0, 1, 0));
            }
            else if (Math.Abs(dir.y) > Math.Abs(dir.z))
            {
                dir = new Weldatix.Open3D.MathLib.Vector3(0, Math.Sign(dir.y), 0);
                if (dir.y > 0) rot = Weldatix.Open3D.MathLib.Quaternion.FromAngleAxis(MathF.PI / 2, new Weldatix.Open3D.MathLib.Vector3(1, 0, 0));
                else
                    rot = Weldatix.Open3D.MathLib.Quaternion.FromAngleAxis(-MathF.PI / 2, new Weldatix.Open3D.MathLib.Vector3(1, 0, 0));
            }
            else
            {
                dir = new Weldatix.Open3D.MathLib.Vector3(0, 0, Math.Sign(dir.z));
                if (dir.z > 0) rot = new Weldatix.Open3D.MathLib.Quaternion(1, 0, 0, 0);
                else
                    rot = Weldatix.Open3D.MathLib.Quaternion.FromAngleAxis(MathF.PI, new Weldatix.Open3D.MathLib.Vector3(0, 1, 0));
            }

            return rot;
        }
        /// <summary>
        /// Resets the offsets to identity, then samples the hip trajectory. The direction runs from
        /// sample 0 to sample min(30, count-1), so 50 samples use index 30 and 10 samples use index
        /// 9; GetRotation snaps it to an axis.
        /// </summary>
        public void EvalReferenceAxis()
        {
            log.Debug("Eval Reference Axis: " + hipNode.Name);
            localToWorldPos = new Weldatix.Open3D.MathLib.Vector3(0, 0, 0);
            localToWorldRot = new Weldatix.Open3D.MathLib.Quaternion(1, 0, 0, 0);

            ObjectMeshAnimationTrajectory trajectory = GetHipTrajectory(null, false);

            Weldatix.Open3D.MathLib.Vector3 hipDir = trajectory.hipPosList[Math.Min(30, trajectory.hipPosList.Count - 1)] - trajectory.hipPosList[0];
            log.Debug("Hip Dir: " + hipDir);

            Weldatix.Open3D.MathLib.Quaternion rot = GetRotation(hipDir);

            // Negating the first hip key position moves the start of the motion to the origin.
            localToWorldPos = - AssimpIOUtils.assimpToMath(hipChannel.PositionKeys[0].Value);
            localToWorldRot = rot;

            // Clearing the cache makes the next GetHipTrajectory call sample again.
            hipTrajectory.Clear();
        }

        /// <summary>
        /// Depth-first pre-order search with case-sensitive ordinal string equality; with duplicate
        /// names the first match wins, and null is returned when nothing matches.
        /// </summary>
        public static Node? FindNodeRecursivelyByName(Node root, string name)
        {
            if (root.Name == name)
                return root;

            for (int i = 0; i < root.ChildCount; i++)
            {
                var result = FindNodeRecursivelyByName(root.Children[i], name);
                if (result is not null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns at once when clipTime equals the time of the previous call, even if resetMoveAxe
        /// or buildWorldCoordinate differ. Otherwise poses the scene, then for each node in
        /// nodeList stores either its world matrix (its transform collected with all ancestors) or
        /// its local transform.
        /// </summary>
        public void Apply(float clipTime, bool resetMoveAxe, bool buildWorldCoordinate)
		{
            if (lastTime == clipTime) return;
            lastTime = clipTime;

			SetBoneNodesAtTime(clipTime, resetMoveAxe);

			for(int   i = 0; i < nodeList.Count; i++)
			{
				Node node = nodeList[i];
				if (buildWorldCoordinate)
				{
					nodeMatrices[i] = Assimp.Matrix4x4.Identity;
					Node ancestor = node;
					while (ancestor != null)
					{
						Matrix4x4 asTransform = ancestor.Transform;
						nodeMatrices[i] *= ancestor.Transform;
						ancestor = ancestor.Parent;
					}
                } else
                    nodeMatrices[i] = node.Transform;

				// _nodeMatrices mirrors the same matrix in the math library's type.
				_nodeMatrices[i] = AssimpIOUtils.assimpToMath(nodeMatrices[i]);
				// The 3x3 conversion keeps only the upper-left block, so the normal matrix carries
				// rotation without translation.
				nodeNormalMatrices[i] = new Matrix3x3(nodeMatrices[i]);
			}
		}
	};
}
