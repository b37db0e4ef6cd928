/*
 * Maps each bone of one mesh to its scene node's position in an animation's nodeList, so bone i
 * reads the matrices at meshToAnimMap[i]; Initialize stores the scene, animation and mesh and
 * fills the map.
 */
using Assimp;
using log4net;
using System;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	internal struct AnimationMeshInfo
	{
        Scene? scene;
        public ObjectMeshAnimation_Assimp anim;
		Mesh? mesh;
		public int[] meshToAnimMap;

        static ILog log = LogManager.GetLogger("AnimationMeshInfo");

        public void Initialize(Scene scene, ObjectMeshAnimation_Assimp anim, Mesh mesh, bool fromImport)
        {
			this.anim = anim;
			this.mesh = mesh;
			this.scene = scene;

            int numAnimations = anim.anim.NodeAnimationChannelCount;

			meshToAnimMap=new int[mesh.BoneCount];
            for (int i = 0; i < mesh.BoneCount; i++)
			{
				Bone bone = mesh.Bones[i];
				Node node = scene.RootNode.FindNode(bone.Name);

				// A bone whose node lies outside the animation's hip subtree gets -1 here, and
				// setup stops.
				meshToAnimMap[i] = anim.nodeList.IndexOf(node);
                if (meshToAnimMap[i] == -1) throw new Exception("BAD NODE : "+bone.Name);
            }
        }
    }
}
