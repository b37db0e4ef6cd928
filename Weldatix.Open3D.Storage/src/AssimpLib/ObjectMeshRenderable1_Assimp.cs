/*
 * Builds a skinned renderable for one Assimp mesh. The constructor finds the scene node that holds
 * the mesh, derives its world transform, initialises one info entry per scene animation and
 * records, for every vertex, which bones move it and by what weight. The SceneAnimator-based Apply
 * first walks the node tree from the hip node to compute each bone's final matrix. It then
 * rebuilds render_vertices as a weighted sum of bone-transformed rest positions and copies normals
 * straight from the mesh. LoadBones must fill the bone tables before ReadNodeHeirarchy can resolve
 * bone names.
 */
using System;
using Assimp;
using log4net;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	public class ObjectMeshRenderable1_Assimp : ObjectMeshRenderable
	{
		private static readonly ILog log = LogManager.GetLogger("ObjectMeshRenderable_Assimp");

		private Assimp.Node rootNode;
		private Assimp.Node meshNode;

		/// <summary>
		/// Product of the mesh node's transform and all its ancestors' transforms, and below it the
		/// inverse of that product.
		/// </summary>
		private Assimp.Matrix4x4 localToWorld;
		private Assimp.Matrix4x4 wordToLocal;

		private int m_NumBones;
		/// <summary>
		/// One entry per mesh vertex, indexed by vertex ID.
		/// </summary>
		private VertexBoneData[] bones;

		/// <summary>
		/// Bone name to index in m_BoneInfo. Bones that share a name share one index.
		/// </summary>
		private Dictionary<string, int> m_BoneMapping = new Dictionary<string, int>();
		private List<BoneInfo> m_BoneInfo = new List<BoneInfo>();

		private Assimp.Matrix4x4 m_GlobalInverseTransform;

		public Assimp.Mesh mesh = null;
	
		/// <summary>
		/// One entry per scene animation, indexed by the animation's index.
		/// </summary>
		private AnimationMeshInfo[] animInfo;
	
		/// <summary>
		/// Parallel lists: boneList[t] pairs with weightList[t].
		/// </summary>
		class VertexBoneData
		{
			public List<int> boneList = new List<int>();
			public List<float> weightList = new List<float>();

			public void AddBoneData(int BoneIndex, float Weight)
			{
				this.boneList.Add(BoneIndex);
				this.weightList.Add(Weight);
			}
		}

		/// <summary>
		/// BoneOffset comes from the mesh bone, and FinalTransformation is rewritten by each
		/// ReadNodeHeirarchy pass.
		/// </summary>
		class BoneInfo
		{
			public Assimp.Matrix4x4 BoneOffset;
			public Assimp.Matrix4x4 FinalTransformation;
		}

		// CONSTRUCTOR


		public ObjectMeshRenderable1_Assimp(ObjectMeshAnimated_Assimp animated, int index, Assimp.Mesh mesh,
			ObjectLayer layer, bool fromImport)
		{

			this.mesh = mesh;
			this.layer = layer;

			this.rootNode = animated.scene.RootNode;
			this.index = index;

			var scene = animated.scene;
			// GetWorldTrasform returns identity for a null node, so a missing node still reaches
			// the throw below.
			this.meshNode = FindNodeMesh(scene, scene.RootNode, mesh);
			this.localToWorld = GetWorldTrasform(this.meshNode);
			// The struct is copied and then inverted in place, so localToWorld keeps its value.
			this.wordToLocal = this.localToWorld; this.wordToLocal.Inverse();

			if (meshNode == null)
				throw new Exception("meshNode");


			this.animInfo = new AnimationMeshInfo[scene.AnimationCount];
			for (int i = 0; i < scene.AnimationCount; ++i)
			{
				this.animInfo[i].Initialize(scene, animated.GetAnimation(i) as ObjectMeshAnimation_Assimp, mesh, fromImport);
			}


			m_GlobalInverseTransform = scene.RootNode.Transform;
			m_GlobalInverseTransform.Inverse();

			this.m_NumBones = 0;
			// Every vertex gets an empty record before LoadBones indexes them by VertexID.
			this.bones = new VertexBoneData[mesh.VertexCount];

			for (int i = 0; i < mesh.VertexCount; ++i)
				this.bones[i] = new VertexBoneData();

			LoadBones(this.bones);
		}


		/// <summary>
		/// Depth-first search that checks a node before its children and returns the first node
		/// that lists this mesh, or null if no node does.
		/// </summary>
		public Assimp.Node FindNodeMesh(Assimp.Scene scene, Assimp.Node node, Assimp.Mesh mesh)
		{
			if (node.MeshCount > 0)
			{
				for (int i = 0; i < node.MeshCount; ++i)
				{
					if (scene.Meshes[node.MeshIndices[i]] == mesh)
						return node;
				}
			}

			Node result = null;

			for (int i = 0; i < node.ChildCount && result == null; ++i)
				result = this.FindNodeMesh(scene, node.Children[i], mesh);

			return result;
		}

		/// <summary>
		/// Multiplies the node's transform by each ancestor's in turn: for node N under P under
		/// root R it returns N * P * R.
		/// </summary>
		public Assimp.Matrix4x4 GetWorldTrasform(Assimp.Node node)
		{
			var res = Assimp.Matrix4x4.Identity;

			Assimp.Node tmp = node;
			while (tmp != null)
			{
				Assimp.Matrix4x4 m = tmp.Transform;
				res = res * tmp.Transform;

				tmp = tmp.Parent;
			}

			return res;
		}


		/// <summary>
		/// The first bone seen with a given name allocates the next index and keeps its offset
		/// matrix. For bones named hip, spine, hip the indices are 0, 1, 0. Every weight is then
		/// appended to its vertex's record.
		/// </summary>
		private void LoadBones(VertexBoneData[] Bones)
		{
			for (int i = 0; i < mesh.BoneCount; i++)
			{
				int BoneIndex = 0;
				String BoneName = mesh.Bones[i].Name;

				if (!m_BoneMapping.ContainsKey(BoneName))
				{
					//Allocate an index for a new bone
					BoneIndex = m_NumBones;
					m_NumBones++;
					BoneInfo bi = new BoneInfo();
					m_BoneInfo.Add(bi);
					m_BoneInfo[BoneIndex].BoneOffset = mesh.Bones[i].OffsetMatrix;
					m_BoneMapping[BoneName] = BoneIndex;
				}
				else
				{
					BoneIndex = m_BoneMapping[BoneName];
				}

				for (int j = 0; j < mesh.Bones[i].VertexWeightCount; j++)
				{
					int VertexID = mesh.Bones[i].VertexWeights[j].VertexID;
					float Weight = mesh.Bones[i].VertexWeights[j].Weight;
					Bones[VertexID].AddBoneData(BoneIndex, Weight);
				}
			}
		}



		/// <summary>
		/// Finds the node's position in the animation's node list, combines that node's transform
		/// with the parent's global transform, and passes the result to the children.
		/// </summary>
		private void ReadNodeHeirarchy(int animIdx, float AnimationTime, Assimp.Node pNode, Assimp.Matrix4x4 ParentTransform)
		{
			string NodeName = pNode.Name;

			int nodeIndex = this.animInfo[animIdx].anim.nodeList.IndexOf(pNode);

			if (nodeIndex == -1)
			{
				int k = 0;
			}

			Assimp.Matrix4x4 bb = this.animInfo[animIdx].anim.nodeMatrices[nodeIndex];


			Assimp.Matrix4x4 NodeTransformation = this.animInfo[animIdx].anim.nodeList[nodeIndex].Transform;

			this.m_GlobalInverseTransform = this.localToWorld;

			Assimp.Matrix4x4 GlobalTransformation = NodeTransformation * ParentTransform;

			if (m_BoneMapping.ContainsKey(NodeName))
			{
				int boneIndex = m_BoneMapping[NodeName];
				// Offset first, then the node's global transform, then the matrix held in
				// m_GlobalInverseTransform, which the line above set to localToWorld.
				m_BoneInfo[boneIndex].FinalTransformation = m_BoneInfo[boneIndex].BoneOffset * GlobalTransformation * m_GlobalInverseTransform;
			}


			for (int i = 0; i < pNode.ChildCount; ++i)
			{
				ReadNodeHeirarchy(animIdx, AnimationTime, pNode.Children[i], GlobalTransformation);
			}
		}




		/// <summary>
		/// Delegates to the animation info with that index, using its hip node.
		/// </summary>
		public ObjectMeshAnimationTrajectory GetHipTrajectory(int animIdx, bool testMode)
		{
			return this.animInfo[animIdx].anim.GetHipTrajectory(this.animInfo[animIdx].anim.hipNode, testMode);
		}


		public void Apply(ObjectMeshAnimation_Assimp anim, float clipTime, float clipWeight, Vector3 _position, Weldatix.Open3D.MathLib.Quaternion _orientation, Vector3 scale, bool resetMoveAxe)
		{

		}

		public void Apply(SceneAnimator a, ObjectMeshAnimation_Assimp anim, float clipTime, float clipWeight, bool resetMoveAxe)
		{
			// The walk starts at the hip node of the first animation info with an identity parent,
			// so only bones in that subtree receive a new FinalTransformation.
			ReadNodeHeirarchy(anim.index, clipTime, this.animInfo[0].anim.hipNode, Assimp.Matrix4x4.Identity);


			Assimp.Vector3D v, n;

			float[] verticesWeightSum = new float[this.render_vertices.Length / 3];
			Array.Clear(verticesWeightSum, 0, verticesWeightSum.Length);


			// Start model animation
			Array.Clear(this.render_vertices, 0, this.render_vertices.Length);
			// Normals are optional. When absent, only positions are rebuilt.
			if (render_normals != null)
				Array.Clear(this.render_normals, 0, this.render_normals.Length);

		


			Assimp.Matrix4x4 transformMatrix;

			Assimp.Matrix4x4 bb;

			// For each vertex of the mesh
			int cnt = mesh.VertexCount;
			for (int i = 0; i < cnt; ++i)
			{
				// Flat layout of three floats per vertex, so vertex 5 occupies entries 15, 16 and
				// 17.
				int vertexIndex = i * 3; 

				// vertex coordinate in mesh context (0,0,0)
				Assimp.Vector3D vertex = this.mesh.Vertices[i];
				// A vertex with no bone weights stays at the origin.
				v = new Assimp.Vector3D(0, 0, 0);
				transformMatrix = new Assimp.Matrix4x4();

				int t = 0;
				int bn = this.bones[i].boneList.Count;
				while (t < bn)
				{
					int bo = this.bones[i].boneList[t];
					float bw = this.bones[i].weightList[t];

					bb = m_BoneInfo[bo].FinalTransformation;
					// The bone's matrix is passed through AssimpIOUtils.Scale with the weight on
					// every axis, and the result is applied to the rest-pose vertex and summed.
					AssimpIOUtils.Scale(ref bb, new Vector3D(bw, bw, bw));
					transformMatrix = AssimpIOUtils.Add(transformMatrix, bb);

					if (bn != 1)
					{
						int k = 0;
					}

					v += (bb) * vertex;

					t++;
				}

				// Store it in the results
				render_vertices[vertexIndex] = v.X;
				render_vertices[vertexIndex + 1] = v.Y;
				render_vertices[vertexIndex + 2] = v.Z;


				// ApplyNormals
				if (render_normals != null)
				{
					// Normals are copied from the mesh without bone transforms.
					var _n = this.mesh.Normals[i];
					n = _n;
					render_normals[vertexIndex] = n.X;
					render_normals[vertexIndex + 1] = n.Y;
					render_normals[vertexIndex + 2] = n.Z;
				}
			}
		}

	}

	/// <summary>
	/// Inside ObjectMeshRenderable1_Assimp the nested class of the same name takes precedence, so
	/// this namespace-level type is the one the rest of the namespace sees.
	/// </summary>
	internal class VertexBoneData
	{
		public List<int> boneList = new List<int>();
		public List<float> weightList = new List<float>();

		public void AddBoneData(int BoneIndex, float Weight)
		{
			this.boneList.Add(BoneIndex);
			this.weightList.Add(Weight);
		}
	}


}
