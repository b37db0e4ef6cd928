using System;
using Assimp;
using log4net;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	/// <summary>
	/// Skins one Assimp mesh from its bone animation. Each Apply rebuilds render_vertices and
	/// render_normals from the rest-pose mesh data, so earlier results are never carried over.
	/// </summary>
	public class ObjectMeshRenderable_Assimp : ObjectMeshRenderable
	{
		private static readonly ILog log = LogManager.GetLogger("ObjectMeshRenderable_Assimp");

		private Assimp.Node rootNode;
		private Assimp.Node meshNode;

		private Assimp.Matrix4x4 localToWorld;
		private Assimp.Matrix4x4 wordToLocal;

		private AnimationMeshInfo[] animInfo;

		public Assimp.Mesh mesh = null;

		// CONSTRUCTOR


		public ObjectMeshRenderable_Assimp(ObjectMeshAnimated_Assimp animated, int index, Assimp.Mesh mesh, ObjectLayer layer, bool fromImport)
		{
			this.mesh = mesh;
			this.layer = layer;

			this.rootNode = animated.scene.RootNode;
			this.index = index;

			var scene = animated.scene;
			// Meshes are matched with ==, so mesh must be an object taken from this scene's Meshes
			// list.
			this.meshNode = this.FindNodeMesh(scene, scene.RootNode, mesh);
			this.localToWorld = this.GetWorldTrasform(this.meshNode);
			// Assimp.Matrix4x4 is a struct, so the copy is inverted in place and localToWorld
			// keeps its value.
			this.wordToLocal = this.localToWorld; this.wordToLocal.Inverse();

			if (meshNode == null)
				throw new Exception("meshNode");


			this.animInfo = new AnimationMeshInfo[scene.AnimationCount];
			for (int i = 0; i < scene.AnimationCount; ++i)
			{
				this.animInfo[i].Initialize(scene, animated.GetAnimation(i) as ObjectMeshAnimation_Assimp, mesh, fromImport);
			}

		}


		/// <summary>
		/// Depth-first search where the first match wins. Returns null when no node under node
		/// references mesh.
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
		/// Static form of FindNodeMesh with the same first-match, depth-first result.
		/// </summary>
		public static Assimp.Node FindNodeRecursively(Assimp.Scene scene, Assimp.Node root, Assimp.Mesh mesh)
		{
			for (int i = 0; i < root.MeshCount; ++i)
				if (scene.Meshes[root.MeshIndices[i]] == mesh)
					return root;

			for (int i = 0; i < root.ChildCount; ++i)
			{
				var n = FindNodeRecursively(scene, root.Children[i], mesh);
				if (n != null)
					return n;
			}

			return null;
		}


		/// <summary>
		/// Multiplies from the node up to the root, giving node * parent * ... * root. The root
		/// transform is applied last.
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

		public ObjectMeshAnimationTrajectory GetHipTrajectory(int animIdx, bool testMode)
		{
			return this.animInfo[animIdx].anim.GetHipTrajectory(this.animInfo[animIdx].anim.hipNode, testMode);
		}



		/// <summary>
		/// Apply animation clip to OBJ
		/// </summary>
		/// <param name="anim">Animation info to apply</param>
		/// <param name="clipTime">Animation clip time</param>
		/// <param name="clipWeight">Animation clip weights</param>
		public void Apply(ObjectMeshAnimation_Assimp anim, float clipTime, float clipWeight, Vector3 _position, Weldatix.Open3D.MathLib.Quaternion _orientation, Vector3 scale, bool resetMoveAxe)
		{
			// The skinned pose is built first, then this placement transform is applied to it in
			// place.
			Apply(anim, clipTime, clipWeight, resetMoveAxe);

			Assimp.Vector3D position = AssimpIOUtils.mathToAssimp(_position);
			Assimp.Quaternion orientation = AssimpIOUtils.mathToAssimp(_orientation);
			Assimp.Vector3D scaleA = AssimpIOUtils.mathToAssimp(scale);

			// Rigid transform with rotation in the upper 3x3 and translation in the fourth column.
			Assimp.Matrix4x4 trasformMatrix = new Assimp.Matrix4x4(orientation.GetMatrix());
			trasformMatrix.A4 = position.X;
			trasformMatrix.B4 = position.Y;
			trasformMatrix.C4 = position.Z;

			// APPLY TRANSFORM FOR VERTEXES
			Assimp.Vector3D v;
			// render_vertices is a flat list of x,y,z triples, so its length must be a multiple of
			// 3.
			for (int i = 0; i < render_vertices.Length; i += 3)
			{
				v.X = render_vertices[i] * scaleA.X;
				v.Y = render_vertices[i + 1] * scaleA.Y;
				v.Z = render_vertices[i + 2] * scaleA.Z;
				v = trasformMatrix * v;
				render_vertices[i] = v.X;
				render_vertices[i + 1] = v.Y;
				render_vertices[i + 2] = v.Z;
			}


			// APPLY TRANSFORM ON VERTEX NORMALS TOO!!!
			if (render_normals != null)
			{
				// Normals are directions, so they get the rotation only. Translation would shift
				// them.
				trasformMatrix = new Assimp.Matrix4x4(orientation.GetMatrix());
				for (int i = 0; i < render_normals.Length; i += 3)
				{
					v.X = render_normals[i];
					v.Y = render_normals[i + 1];
					v.Z = render_normals[i + 2];
					v = trasformMatrix * v;
					render_normals[i] = v.X;
					render_normals[i + 1] = v.Y;
					render_normals[i + 2] = v.Z;
				}
			}

		}

		/// <summary>
		/// Apply animation clip
		/// </summary>
		/// <param name="anim"></param>
		/// <param name="clipTime"></param>
		/// <param name="clipWeight"></param>
		public void Apply(ObjectMeshAnimation_Assimp anim, float clipTime, float clipWeight, bool resetMoveAxe)				
		{
			Assimp.Vector3D v, n;

			float[] verticesWeightSum = new float[this.render_vertices.Length / 3];
			Array.Clear(verticesWeightSum, 0, verticesWeightSum.Length);


			// Start model animation
			Array.Clear(this.render_vertices, 0, this.render_vertices.Length);
			if (render_normals != null)
				Array.Clear(this.render_normals, 0, this.render_normals.Length);

			rootNode.Transform.Inverse();

			// For each bone of the mesh
			for (int b = 0; b < mesh.BoneCount; ++b)
			{
				// Get properties of current bone
				Assimp.Bone currentBone = mesh.Bones[b];

				// Get the offset matrix of the current bone
				// this matrix is used to move the mesh of the bone in the "context" of the bone
				Assimp.Matrix4x4 offsetMatrix = currentBone.OffsetMatrix;

				// Get current node transformation
				Assimp.Matrix4x4 nodeTransf = anim.nodeMatrices[animInfo[anim.index].meshToAnimMap[b]];


				// Get the combined transformation matrix
				// FIRST:  offsetMatrix: move vertex(es) from mesh (0,0,0) to the same position of this bone
				// SECOND: boneMatrix: transform vertex(es) following node transform
				// ( I don't konw why local->world is not required here )
				var transformMatrix = offsetMatrix * nodeTransf;

				// The upper 3x3 of the bone matrix, without translation, is used for normals.
				Assimp.Matrix3x3 normalizeMatrix = new Assimp.Matrix3x3(transformMatrix);

				if (currentBone.Name != anim.nodeList[this.animInfo[anim.index].meshToAnimMap[b]].Name)
				{
					int k = 0;
				}

				// For all vertex of the mesh affected by current bone
				for (int w = 0; w < currentBone.VertexWeightCount; ++w)
				{
					// Get structure of weight
					Assimp.VertexWeight weight = currentBone.VertexWeights[w];

					// Vertex ID in total vertices
					int vertexID = weight.VertexID;
					// Example: vertexID 5 maps to floats 15, 16 and 17.
					int vertexIndex = vertexID * 3;    //** <- ATTENZIONE FORMATO A TRE VALORI (X,Y,Z)  ***

					// vertex coordinate in mesh context (0,0,0)
					Assimp.Vector3D vertex = this.mesh.Vertices[vertexID];

					// Multiply vertex*Weitgh*Bonemxtrx  >> Position in SCENE
					v = (clipWeight * weight.Weight) * (transformMatrix * vertex); 

					// Per-vertex sum of raw bone weights, not scaled by clipWeight.
					verticesWeightSum[vertexIndex/3] += weight.Weight;

					// Accumulate it on the results
					render_vertices[vertexIndex] += v.X;
					// Example with weights 0.7 and 0.3 and clipWeight 1: the vertex ends at
					// 0.7*M1*p + 0.3*M2*p.
					render_vertices[vertexIndex + 1] += v.Y;
					render_vertices[vertexIndex + 2] += v.Z;


					// ApplyNormals
					if (render_normals != null)
					{
						// AccumulateNormals
						var normalN = this.mesh.Normals[weight.VertexID];


						n = (weight.Weight) * (normalizeMatrix * normalN);

						render_normals[vertexIndex] += n.X;
						render_normals[vertexIndex + 1] += n.Y;
						render_normals[vertexIndex + 2] += n.Z;
					}

				}
			}

			for (int v2 = 0; v2 < verticesWeightSum.Length; v2++)
			{
				if (Math.Abs(verticesWeightSum[v2] - 1.0f) > 0.1)
				{
					int k = 0;
				}
			}


		}
	}
}
