/*
 * Wraps an Assimp scene as an animated mesh: Initialize builds one animation wrapper per scene
 * animation and one renderable per scene mesh, pairing mesh i with Layers[i]. ApplyAnimation poses
 * the chosen animation and then hands it to the renderables. Load must run before Initialize for
 * saved local-to-world values to be applied, and Initialize must run before the getters or
 * ApplyAnimation, since the lists are null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assimp;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	
    public class ObjectMeshAnimated_Assimp : ObjectMeshAnimatedKeys
	{
		List<ObjectMeshRenderable_Assimp> meshList;
		List<ObjectMeshAnimation_Assimp> animationList;

        /// <summary>
        /// Set by Initialize before the animations are built, since each animation wrapper reads it
        /// from this object.
        /// </summary>
        public Assimp.Scene? scene = null;
        /// <summary>
        /// Holds records read by Load until Initialize copies their values.
        /// </summary>
        List<ObjectMeshAnimation> loaded_animationList = null;

		public override int GetNumRenderable => meshList.Count;

		public override int GetNumAnimations => animationList.Count;

		private SceneAnimator? sceneAnimator = null;

		public ObjectMeshAnimated_Assimp()
		{
		}

		public override IObjectMeshRenderable GetRenderable(int idx)
		{
			return meshList[idx];
		}
		public override ObjectMeshAnimation GetAnimation(int idx)
		{
			return animationList[idx];
		}

		public void Initialize(Scene scene, bool fromImport)
		{
            this.scene = scene;

			animationList = new List<ObjectMeshAnimation_Assimp>();
			int idx = 0;
			foreach (Animation anim in scene.Animations)
			{
                animationList.Add(new ObjectMeshAnimation_Assimp(this, idx++, anim, fromImport));
			}

            meshList = new List<ObjectMeshRenderable_Assimp>();

			// Layers must already hold exactly one entry per scene mesh; otherwise setup stops
			// here.
			if (scene.Meshes.Count != Layers.Count) throw new Exception("Bad animated mesh size");

            idx = 0;
			foreach (Mesh m in scene.Meshes)
			{
				meshList.Add(new ObjectMeshRenderable_Assimp(this, idx, m, Layers[idx++], fromImport));
			}

            // Saved values are applied only when the saved count matches the scene's animation
            // count; otherwise the animations keep the values from their constructors.
            if (loaded_animationList != null && loaded_animationList.Count == animationList.Count)
            {
                for (int i = 0; i < loaded_animationList.Count; i++)
                {
                    animationList[i].localToWorldPos = loaded_animationList[i].localToWorldPos;
                    animationList[i].localToWorldRot = loaded_animationList[i].localToWorldRot;
                    animationList[i].localToWorldScale = loaded_animationList[i].localToWorldScale;
				}
            }
		}

		/// <summary>
		/// Appends line segments as point pairs: for each node with a parent, the parent's global
		/// position then its own. Transposing moves the translation into D1..D3. The top call
		/// passes Identity as parent, so when piNode has a parent the first segment starts at the
		/// origin (0,0,0).
		/// </summary>
		public int RenderSkeleton(List<Weldatix.Open3D.MathLib.Vector3> pointList, SceneAnimator mAnimator, Node piNode, Matrix4x4 piMatrix, Matrix4x4 parent)
		{
			Matrix4x4 mTransform = mAnimator.GetGlobalTransform(piNode);
			mTransform.Transpose();
			

			if (piNode.Parent != null)
			{
				pointList.Add(new Weldatix.Open3D.MathLib.Vector3(parent.D1, parent.D2, parent.D3));
				pointList.Add(new Weldatix.Open3D.MathLib.Vector3(mTransform.D1, mTransform.D2, mTransform.D3));
			}

			for (int i = 0; i < piNode.ChildCount; i++)
				RenderSkeleton(pointList, mAnimator, piNode.Children[i], piMatrix, mTransform);

			return 1;
		}

		/// <summary>
		/// Draws one skeleton per animation, each starting at that animation's hip node.
		/// </summary>
		override public void RenderSkeleton(List<Weldatix.Open3D.MathLib.Vector3> pointList)
		{
			foreach (var anim in animationList)
			{
                RenderSkeleton(pointList, sceneAnimator, anim.hipNode, Matrix4x4.Identity, Matrix4x4.Identity);
			}
		}


		public override void ApplyAnimation(int animationIdx, float time, float weight)
		{
			bool doResetMoveAxe = true;

			// Apply returns at once if time equals the time of its previous call, so repeated
			// calls at one time reuse the matrices.
			animationList[animationIdx].Apply(time, false, true);
            foreach (ObjectMeshRenderable_Assimp mesh in meshList)
			{
				mesh.Apply(animationList[animationIdx], time, weight, false);
			}
		}

		public override void ApplyAnimation(int animationIdx, float time, float weight, Weldatix.Open3D.MathLib.Vector3 position, Weldatix.Open3D.MathLib.Quaternion orientation, Weldatix.Open3D.MathLib.Vector3 scale, bool resetMoveAxe)
		{
			animationList[animationIdx].Apply(time, resetMoveAxe, true);
            foreach (ObjectMeshRenderable_Assimp mesh in meshList)
				mesh.Apply(animationList[animationIdx], time, weight, position, orientation, scale, resetMoveAxe);
		}

        /// <summary>
        /// Same as the overload above but poses only the renderable at meshIdx.
        /// </summary>
        public override void ApplyAnimation(int meshIdx, int animationIdx, float time, float weight, Weldatix.Open3D.MathLib.Vector3 position, Weldatix.Open3D.MathLib.Quaternion orientation, Weldatix.Open3D.MathLib.Vector3 scale, bool resetMoveAxe)
        {
            animationList[animationIdx].Apply(time, resetMoveAxe, true);
            meshList[meshIdx].Apply(animationList[animationIdx], time, weight, position, orientation, scale, resetMoveAxe);
        }
        public override IObjectMeshAnimationTrajectory GetHipTrajectory(int meshIdx, int animIdx, bool testMode)
		{
			return meshList[meshIdx].GetHipTrajectory(animIdx, testMode);
		}


        /// <summary>
        /// Writes the animation count, then each animation's record; Load reads the same layout.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(animationList.Count);
            foreach (ObjectMeshAnimation_Assimp a in animationList)
                a.Save(writer);
        }

        public void Load(BinaryReader reader)
        {
            int numAnim = reader.ReadInt32();
            loaded_animationList = new List<ObjectMeshAnimation>();
            for (int i = 0; i < numAnim; i++)
            {
                loaded_animationList.Add(new ObjectMeshAnimation());
                loaded_animationList[i].Load(reader);
            }
        }
    }


}
