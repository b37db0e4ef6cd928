/*
 * Mirrors an Assimp scene's node hierarchy as SceneAnimNode objects and links each node to the
 * channel with the same name in the selected animation. Calculate has AnimEvaluator produce
 * channel matrices for a time, copies them into the linked nodes' local transforms and recomputes
 * every global transform from the root down. GetBoneMatrices then combines each bone's offset, its
 * node's global transform and the inverse of the mesh node's global transform. Until the first
 * Calculate, global transforms reflect the rest pose. Nodes are looked up by name, so when names
 * repeat the last node created wins.
 */
using Assimp;
using Assimp.Unmanaged;
using log4net;
using System.Collections.Generic;
using Weldatix.Open3D.Axiom;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	#region Internal
	/// <summary>
	/// A node in a imported hierarchy, used to perform an animation.
	/// </summary>
	public class SceneAnimNode
	{
		/// <summary>
		/// Key in mNodesByName, and compared with channel NodeName to find this node's channel.
		/// </summary>
		public string mName;
		public SceneAnimNode mParent;

		public List<SceneAnimNode> mChildren = new List<SceneAnimNode>();

		/// <summary>
		/// Index into the AnimEvaluator's transform array, or -1 when no channel of the current
		/// animation targets this node.
		/// </summary>
		public int mChannelIndex;

		/// <summary>
		/// The local transformation matrix of this node in its rest pose.
		/// </summary>
		public Assimp.Matrix4x4 mPoseTransform = Assimp.Matrix4x4.Identity;

		/// <summary>
		/// The local transformation matrix of this node at the current time
		/// </summary>
		public Assimp.Matrix4x4 mLocalTransform = Assimp.Matrix4x4.Identity;
		/// <summary>
		/// The global transformation matrix of this node at the current time.
		/// </summary>
		public Assimp.Matrix4x4 mGlobalTransform = Assimp.Matrix4x4.Identity;


		public SceneAnimNode()
		{
			this.mChannelIndex = -1;
			this.mParent = null;
		}

		/// <summary>
		/// Sets only the pose transform. CreateNodeTree sets the local transform right after.
		/// </summary>
		public SceneAnimNode(string name, Assimp.Matrix4x4 poseTrx)
		{
			this.mName = name;
			this.mChannelIndex = -1;
			this.mParent = null;

			this.mPoseTransform = poseTrx;
		}
	}
	#endregion Internal

	public class SceneAnimator
	{
		private static readonly ILog log = LogManager.GetLogger("SceneAnimator");

		// scene being evaluated
		private Assimp.Scene mScene;
		// animevaluator
		private int mCurrentAnimIndex;
		/// <summary>
		/// Null when the selected index is beyond the scene's animations, which makes Calculate a
		/// no-op.
		/// </summary>
		private AnimEvaluator mAnimEvaluator;
		private SceneAnimNode mRootNode;
		// all nodes
		private Dictionary<string, SceneAnimNode> mNodesByName = new Dictionary<string, SceneAnimNode>();
		/// <summary>
		/// Bone name to scene node, gathered across all meshes. A name seen in several meshes maps
		/// to the same lookup result.
		/// </summary>
		private Dictionary<string, Assimp.Node> mBoneNodesByName = new Dictionary<string, Assimp.Node>();


		/// <summary>
		/// calculated pose-matrices, including the meshes' default transforms. Should be equal to source mesh
		/// dimensions.
		/// </summary>
		private Assimp.Matrix4x4[] mTransforms;

		/// <summary>
		/// Returned for nodes that have no entry in mNodesByName.
		/// </summary>
		private Assimp.Matrix4x4 mIdentityMatrix;


		/// <summary>
		/// Constructs a new SceneAnimator
		/// </summary>
		/// <param name="pScene">Scene object of assimp library</param>
		public SceneAnimator(Assimp.Scene pScene)
			: this(pScene, 0)
		{
		}

		/// <summary>
		/// Constructs a new SceneAnimator
		/// </summary>
		/// <param name="pScene">Scene object of assimp library</param>
		/// <param name="pAnimIndex">Animation index</param>
		public SceneAnimator(Assimp.Scene pScene, int pAnimIndex)
		{
			this.mScene = pScene;
			// Starting at -1 keeps SetAnimIndex below from returning early when index 0 is
			// requested.
			this.mCurrentAnimIndex = -1;
			this.mAnimEvaluator = null;
			this.mRootNode = null;

			for (int i = 0; i < pScene.MeshCount; i++)
			{
				var m = pScene.Meshes[i];

				for (int j = 0; j < m.BoneCount; j++)
				{
					var b = m.Bones[j];

					this.mBoneNodesByName[b.Name] = pScene.RootNode.FindNode(b.Name);
				}
			}



			this.mIdentityMatrix = Assimp.Matrix4x4.Identity;



			SetAnimIndex(pAnimIndex);
		}

		public void SetAnimIndex(int pAnimIndex)
		{
			// Reselecting the current index keeps the existing tree and its last computed
			// transforms.
			if (pAnimIndex == this.mCurrentAnimIndex)
				return;

			this.mRootNode = null;
			this.mAnimEvaluator = null;
			// Name entries are cleared so the rebuilt tree replaces every old node.
			this.mNodesByName.Clear();

			this.mCurrentAnimIndex = pAnimIndex;
			this.mRootNode = CreateNodeTree(this.mScene.RootNode, null);

			// Beyond the last animation the tree still exists with every channel index at -1, but
			// no evaluator is created.
			if (this.mCurrentAnimIndex >= this.mScene.AnimationCount)
				return;

			this.mAnimEvaluator = new AnimEvaluator(this.mScene.Animations[this.mCurrentAnimIndex]);
		}

		/// <summary>
		/// pTime is in seconds. AnimEvaluator converts it to ticks.
		/// </summary>
		public void Calculate(double pTime)
		{
			if (this.mAnimEvaluator == null)
				return;

			this.mAnimEvaluator.Evaluate(pTime);

			UpdateTransforms(this.mRootNode, this.mAnimEvaluator.GetTransformations());
		}

		/// <summary>
		/// Returns identity for a node whose name has no entry in the tree.
		/// </summary>
		public Assimp.Matrix4x4 GetLocalTransform(Assimp.Node node)
		{
			if (!mNodesByName.ContainsKey(node.Name))
			{
				return mIdentityMatrix;
			}

			return this.mNodesByName[node.Name].mLocalTransform;
		}

		public Assimp.Matrix4x4 GetGlobalTransform(Assimp.Node node)
		{
			if (!mNodesByName.ContainsKey(node.Name))
			{
				return mIdentityMatrix;
			}

			return this.mNodesByName[node.Name].mGlobalTransform;
		}

		public int CurrentAnimIndex()
		{
			return this.mCurrentAnimIndex;
		}

		/// <summary>
		/// Null when the selected index is beyond the scene's animations.
		/// </summary>
		public Assimp.Animation CurrentAnim()
		{
			return this.mCurrentAnimIndex < this.mScene.AnimationCount ? this.mScene.Animations[this.mCurrentAnimIndex] : null;
		}

		/// <summary>
		/// Parents are created before their children, so CalculateGlobalTransform can walk the
		/// parent chain while the tree is still being built.
		/// </summary>
		protected SceneAnimNode CreateNodeTree(Assimp.Node pNode, SceneAnimNode pParent)
		{
			SceneAnimNode tmp = new SceneAnimNode(pNode.Name, pNode.Transform);

			tmp.mParent = pParent;

			this.mNodesByName[pNode.Name] = tmp;

			tmp.mLocalTransform = pNode.Transform;
			CalculateGlobalTransform(tmp);

			if (this.mCurrentAnimIndex < this.mScene.AnimationCount)
			{
				tmp.mChannelIndex = -1;
				Assimp.Animation a = this.mScene.Animations[this.mCurrentAnimIndex];

				for (int i = 0; i < a.NodeAnimationChannelCount; i++)
				{
					// The first channel whose name matches is used.
					if (a.NodeAnimationChannels[i].NodeName != tmp.mName) continue;

					tmp.mChannelIndex = i;
					break;
				}
			}

			for (int i = 0; i < pNode.ChildCount; i++)
			{
				SceneAnimNode node = CreateNodeTree(pNode.Children[i], tmp);
				tmp.mChildren.Add(node);
			}

			return tmp;
		}

		/// <summary>
		/// Nodes without a channel keep their previous local transform. A parent is updated before
		/// its children.
		/// </summary>
		protected void UpdateTransforms(SceneAnimNode pNode, Assimp.Matrix4x4[] pTransforms)
		{
			if (pNode.mChannelIndex != -1)
			{
				pNode.mLocalTransform = pTransforms[pNode.mChannelIndex];
			}

			CalculateGlobalTransform(pNode);

			for (int i = 0; i < pNode.mChildren.Count; ++i)
				UpdateTransforms(pNode.mChildren[i], pTransforms);
		}

		/// <summary>
		/// Walks up the parent chain. For C under B under A the result is C.local * B.local *
		/// A.local, the same order GetWorldTrasform uses.
		/// </summary>
		protected void CalculateGlobalTransform(SceneAnimNode pInternalNode)
		{
			pInternalNode.mGlobalTransform = pInternalNode.mLocalTransform;

			var node2 = pInternalNode.mParent;
			while (node2 != null)
			{
				pInternalNode.mGlobalTransform = pInternalNode.mGlobalTransform * node2.mLocalTransform;
				node2 = node2.mParent;
			}
		}




		/// <summary>
		/// Each entry is a signed 3x3 cofactor scaled by 1/det. A determinant of exactly zero
		/// returns the input unchanged.
		/// </summary>
		private Assimp.Matrix4x4 Inverse(Assimp.Matrix4x4 m)
		{
			float det = m.Determinant();
			if (det == 0)
			{
				return m;
			}
			float detInv = (1.0f / det);

			Assimp.Matrix4x4 res;

			res.A1 = detInv * (m.B2 * (m.C3 * m.D4 - m.C4 * m.D3) + m.B3 * (m.C4 * m.D2 - m.C2 * m.D4) + m.B4 * (m.C2 * m.D3 - m.C3 * m.D2));
			res.A2 = -detInv * (m.A2 * (m.C3 * m.D4 - m.C4 * m.D3) + m.A3 * (m.C4 * m.D2 - m.C2 * m.D4) + m.A4 * (m.C2 * m.D3 - m.C3 * m.D2));
			res.A3 = detInv * (m.A2 * (m.B3 * m.D4 - m.B4 * m.D3) + m.A3 * (m.B4 * m.D2 - m.B2 * m.D4) + m.A4 * (m.B2 * m.D3 - m.B3 * m.D2));
			res.A4 = -detInv * (m.A2 * (m.B3 * m.C4 - m.B4 * m.C3) + m.A3 * (m.B4 * m.C2 - m.B2 * m.C4) + m.A4 * (m.B2 * m.C3 - m.B3 * m.C2));

			res.B1 = -detInv * (m.B1 * (m.C3 * m.D4 - m.C4 * m.D3) + m.B3 * (m.C4 * m.D1 - m.C1 * m.D4) + m.B4 * (m.C1 * m.D3 - m.C3 * m.D1));
			res.B2 = detInv * (m.A1 * (m.C3 * m.D4 - m.C4 * m.D3) + m.A3 * (m.C4 * m.D1 - m.C1 * m.D4) + m.A4 * (m.C1 * m.D3 - m.C3 * m.D1));
			res.B3 = -detInv * (m.A1 * (m.B3 * m.D4 - m.B4 * m.D3) + m.A3 * (m.B4 * m.D1 - m.B1 * m.D4) + m.A4 * (m.B1 * m.D3 - m.B3 * m.D1));
			res.B4 = detInv * (m.A1 * (m.B3 * m.C4 - m.B4 * m.C3) + m.A3 * (m.B4 * m.C1 - m.B1 * m.C4) + m.A4 * (m.B1 * m.C3 - m.B3 * m.C1));

			res.C1 = detInv * (m.B1 * (m.C2 * m.D4 - m.C4 * m.D2) + m.B2 * (m.C4 * m.D1 - m.C1 * m.D4) + m.B4 * (m.C1 * m.D2 - m.C2 * m.D1));
			res.C2 = -detInv * (m.A1 * (m.C2 * m.D4 - m.C4 * m.D2) + m.A2 * (m.C4 * m.D1 - m.C1 * m.D4) + m.A4 * (m.C1 * m.D2 - m.C2 * m.D1));
			res.C3 = detInv * (m.A1 * (m.B2 * m.D4 - m.B4 * m.D2) + m.A2 * (m.B4 * m.D1 - m.B1 * m.D4) + m.A4 * (m.B1 * m.D2 - m.B2 * m.D1));
			res.C4 = -detInv * (m.A1 * (m.B2 * m.C4 - m.B4 * m.C2) + m.A2 * (m.B4 * m.C1 - m.B1 * m.C4) + m.A4 * (m.B1 * m.C2 - m.B2 * m.C1));

			res.D1 = -detInv * (m.B1 * (m.C2 * m.D3 - m.C3 * m.D2) + m.B2 * (m.C3 * m.D1 - m.C1 * m.D3) + m.B3 * (m.C1 * m.D2 - m.C2 * m.D1));
			res.D2 = detInv * (m.A1 * (m.C2 * m.D3 - m.C3 * m.D2) + m.A2 * (m.C3 * m.D1 - m.C1 * m.D3) + m.A3 * (m.C1 * m.D2 - m.C2 * m.D1));
			res.D3 = -detInv * (m.A1 * (m.B2 * m.D3 - m.B3 * m.D2) + m.A2 * (m.B3 * m.D1 - m.B1 * m.D3) + m.A3 * (m.B1 * m.D2 - m.B2 * m.D1));
			res.D4 = detInv * (m.A1 * (m.B2 * m.C3 - m.B3 * m.C2) + m.A2 * (m.B3 * m.C1 - m.B1 * m.C3) + m.A3 * (m.B1 * m.C2 - m.B2 * m.C1));
			return res;
		}



		/// <summary>
		/// Get transforms for the specified node
		/// </summary>
		/// <param name="pNode"></param>
		/// <returns></returns>
		public Assimp.Matrix4x4[] GetBoneMatrices(Assimp.Node pNode)
		{
			return GetBoneMatrices(pNode, 0);
		}

		/// <summary>
		/// Get transforms for the specified node, pMeshIndex is the index of the mesh
		/// </summary>
		/// <param name="pNode"></param>
		/// <param name="pMeshIndex"></param>
		/// <returns></returns>
		public Assimp.Matrix4x4[] GetBoneMatrices(Assimp.Node pNode, int pMeshIndex)
		{
			// pMeshIndex selects among the node's own mesh indices, not among the scene's meshes.
			int tmp = pNode.MeshIndices[pMeshIndex];
			Assimp.Mesh a = this.mScene.Meshes[tmp];

			// A new array per call with one matrix per bone, stored in mTransforms.
			this.mTransforms = new Assimp.Matrix4x4[a.BoneCount];

			Assimp.Matrix4x4 globalInverseMeshTransform = Inverse(GetGlobalTransform(pNode));

			for (int i = 0; i < a.BoneCount; ++i)
			{
				Assimp.Bone b = a.Bones[i];
				// The bone's node comes from the table built in the constructor, and its animated
				// global transform is read by name.
				Assimp.Matrix4x4 trx = GetGlobalTransform(this.mBoneNodesByName[b.Name]);

				// Offset first, then the bone's global transform, then the inverse mesh-node
				// transform. Results follow the mesh's Bones order.
				Assimp.Matrix4x4 trxFinal = b.OffsetMatrix * trx * globalInverseMeshTransform;

				this.mTransforms[i] = trxFinal;


			}
			// Returns the array just stored. The next call replaces the field with a new array.
			return this.mTransforms;
		}
	}
}
