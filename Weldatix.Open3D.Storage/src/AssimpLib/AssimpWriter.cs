/*
 * Serializes an animated mesh into a binary stream: a header of magic number, format version and a
 * parser id (2 for the Assimp path, 1 for the Ogre path), then the payload. For Assimp objects the
 * payload is the whole scene (scene flags, the node tree, meshes, materials, animations), then the
 * object's own animation data from Save, then one transform matrix per layer; Ogre objects skip
 * the scene part. The Write overloads emit each record field by field with count prefixes, so a
 * reader must consume the fields in exactly this order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Assimp;
using log4net;
using Weldatix.Open3D.Storage.O3D;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	public class AssimpWriter : O3dWriter
	{
		/// <summary>
		/// A new array is built on each read; the writer offers a single format.
		/// </summary>
		public override ObjectFormat[] OutputFormats {
			get
			{
				ObjectFormat[] of = {
					new ObjectFormat("Animated Mesh O3D", ".o3d.animated")
				};
				return of;
			}
		}

		ILog log = LogManager.GetLogger("AssimpWriter");

		public AssimpWriter()
		{
		}

		/// <summary>
		/// Both header values are written as 4-byte unsigned integers ahead of the parser id.
		/// </summary>
		private const uint magicNumber = 0x9998;
		private const uint versionNumber = 3;

		protected override void WriteLayersToStream(ObjectMesh _obj, BinaryWriter writer)
		{
			// Only these two object types are accepted; any other ObjectMesh throws before
			// anything is written.
			if (!(_obj is ObjectMeshAnimated_Assimp) && !(_obj is ObjectMeshAnimated_Ogre)) throw new Exception("Object must be a ObjectMeshAnimated_Assimp or ObjectMeshAnimated_Ogre");

			if (_obj is ObjectMeshAnimated_Ogre)
				WriteLayersToStream_AnimatedOgre(_obj, writer);
			if (_obj is ObjectMeshAnimated_Assimp)
				WriteLayersToStream_AnimatedAssimp(_obj, writer);
		}

		private void WriteLayersToStream_Assimp(ObjectMesh _obj, BinaryWriter writer)
		{
			AssimpContext assimpContext = new AssimpContext();
		}
		private void WriteLayersToStream_AnimatedAssimp(ObjectMesh _obj, BinaryWriter writer)
		{
			ObjectMeshAnimated_Assimp obj = (ObjectMeshAnimated_Assimp)_obj;

            // Parser id 2 tells a reader that a serialized Assimp scene follows the header.
            uint objMagicStringParser = 0x00000002;
            writer.Write(magicNumber);
			writer.Write(versionNumber);
			writer.Write(objMagicStringParser);

			try
			{
                Scene scene = obj.scene;
                // The flags enum goes out as a 4-byte int.
                writer.Write((int)scene.SceneFlags);
                // The node tree is written from the root, before any mesh.
                Write(scene, scene.RootNode, writer);

                writer.Write(scene.MeshCount);
                for (int m = 0; m < scene.MeshCount; m++)
                {
                    Write(scene, scene.Meshes[m], writer);
                }
                writer.Write(scene.MaterialCount);
                for (int m = 0; m < scene.MaterialCount; m++)
                {
                    Write(scene, scene.Materials[m], writer);
                }
                writer.Write(scene.AnimationCount);
                for (int m = 0; m < scene.AnimationCount; m++)
                {
                    Write(scene, scene.Animations[m], writer);
                }

                // Save writes the animation count and each animation's own record, after all scene
                // sections.
                obj.Save(writer);

                // Layer count, then sixteen matrix entries per layer in row order m00 to m33.
                writer.Write(obj.Layers.Count);

                for (int i = 0; i < obj.Layers.Count; i++)
				{
					ObjectLayer l = obj.Layers[i];
					writer.Write(l.Transform.m00);
					writer.Write(l.Transform.m01);
					writer.Write(l.Transform.m02);
					writer.Write(l.Transform.m03);
					writer.Write(l.Transform.m10);
					writer.Write(l.Transform.m11);
					writer.Write(l.Transform.m12);
					writer.Write(l.Transform.m13);
					writer.Write(l.Transform.m20);
					writer.Write(l.Transform.m21);
					writer.Write(l.Transform.m22);
					writer.Write(l.Transform.m23);
					writer.Write(l.Transform.m30);
					writer.Write(l.Transform.m31);
					writer.Write(l.Transform.m32);
					writer.Write(l.Transform.m33);
				}
			} catch (Exception e)
			{
				// A failure is logged and passed on to the caller, since the stream may end
				// part-way through a section.
				log.Error(e.ToString());
				throw;
			} finally
			{
			}
		}
		private void WriteLayersToStream_AnimatedOgre(ObjectMesh _obj, BinaryWriter writer)
		{
			ObjectMeshAnimated_Ogre obj = (ObjectMeshAnimated_Ogre)_obj;

            // Parser id 1 marks a payload with no scene section: just the object's saved data and
            // the layer matrices.
            uint objFormatMagicString = 0x00000001;
            writer.Write(magicNumber);
			writer.Write(versionNumber);
			writer.Write(objFormatMagicString);

			try
			{
                obj.Save(writer);
                writer.Write(obj.Layers.Count);

                for (int i = 0; i < obj.Layers.Count; i++)
				{
					ObjectLayer l = obj.Layers[i];
					writer.Write(l.Transform.m00);
					writer.Write(l.Transform.m01);
					writer.Write(l.Transform.m02);
					writer.Write(l.Transform.m03);
					writer.Write(l.Transform.m10);
					writer.Write(l.Transform.m11);
					writer.Write(l.Transform.m12);
					writer.Write(l.Transform.m13);
					writer.Write(l.Transform.m20);
					writer.Write(l.Transform.m21);
					writer.Write(l.Transform.m22);
					writer.Write(l.Transform.m23);
					writer.Write(l.Transform.m30);
					writer.Write(l.Transform.m31);
					writer.Write(l.Transform.m32);
					writer.Write(l.Transform.m33);
				}
			}
			catch (Exception e)
			{
				log.Error(e.ToString());
				throw;
			}
			finally
			{
			}
		}

        /// <summary>
        /// A bone list is a count followed by each bone.
        /// </summary>
        private void WriteArray(List<Bone> list, BinaryWriter writer)
        {
            writer.Write(list.Count);
            for (int i = 0; i < list.Count; i++) Write(list[i], writer);
        }
        /// <summary>
        /// Name, weight count, then each (vertex id, weight) pair, then the offset matrix.
        /// </summary>
        private void Write(Bone bone, BinaryWriter writer)
        {
            writer.Write(bone.Name);

            writer.Write(bone.VertexWeightCount);
            for (int i = 0; i < bone.VertexWeightCount; i++)
            {
                writer.Write(bone.VertexWeights[i].VertexID);
                writer.Write(bone.VertexWeights[i].Weight);
            }
            AssimpIOUtils.Write(bone.OffsetMatrix, writer);
        }

        /// <summary>
        /// Record layout: name, primitive type as int, material index, the vertex, normal, tangent,
        /// bitangent and face arrays, then counted colour channels, counted texture coordinate
        /// channels and the bones.
        /// </summary>
        private void Write(Scene scene, Mesh mesh, BinaryWriter writer)
        {
            writer.Write(mesh.Name);
            writer.Write((int)mesh.PrimitiveType);
            writer.Write(mesh.MaterialIndex);

            AssimpIOUtils.WriteArray(mesh.Vertices, writer);
            AssimpIOUtils.WriteArray(mesh.Normals, writer);
            AssimpIOUtils.WriteArray(mesh.Tangents, writer);
            AssimpIOUtils.WriteArray(mesh.BiTangents, writer);
            AssimpIOUtils.WriteArray(mesh.Faces, writer);

            // Each channel count is written before its channels so the reader knows how many
            // arrays follow.
            writer.Write(mesh.VertexColorChannelCount);
            for (int i = 0; i < mesh.VertexColorChannelCount; i++)
                AssimpIOUtils.WriteArray(mesh.VertexColorChannels[i], writer);

            writer.Write(mesh.TextureCoordinateChannelCount);
            for (int i = 0; i < mesh.TextureCoordinateChannelCount; i++)
                AssimpIOUtils.WriteArray(mesh.TextureCoordinateChannels[i], writer);

            WriteArray(mesh.Bones, writer);
        }

        /// <summary>
        /// Only the name and five colour values are stored; textures and other material properties
        /// are not written.
        /// </summary>
        private void Write(Scene scene, Material mat, BinaryWriter writer)
        {
            writer.Write(mat.Name);

            AssimpIOUtils.Write(mat.ColorDiffuse, writer);
            AssimpIOUtils.Write(mat.ColorEmissive, writer);
            AssimpIOUtils.Write(mat.ColorSpecular, writer);
            AssimpIOUtils.Write(mat.ColorTransparent, writer);
            AssimpIOUtils.Write(mat.ColorAmbient, writer);
        }

        /// <summary>
        /// Writes a node and then, recursively, each of its children, so the tree is laid out
        /// depth-first in pre-order.
        /// </summary>
        private void Write(Scene scene, Node node, BinaryWriter writer)
		{
            writer.Write(node.Name);
            AssimpIOUtils.Write(node.Transform, writer);
            // The root has no parent, so the literal string "NULL" stands in for its parent name.
            if(node.Parent!=null) writer.Write(node.Parent.Name);
            else writer.Write("NULL");

            AssimpIOUtils.WriteArray(node.MeshIndices, writer);
            // The child count precedes the children so a reader can rebuild the hierarchy by
            // recursing the same way.
            writer.Write(node.ChildCount);
            for (int i = 0; i < node.ChildCount; i++) Write(scene, node.Children[i], writer);
        }

        /// <summary>
        /// Record layout: name, duration in ticks, ticks per second, channel count, then per
        /// channel the node name, the position, rotation and scaling key arrays, and the pre and
        /// post states.
        /// </summary>
        private void Write(Scene scene, Animation anim, BinaryWriter writer)
        {
            writer.Write(anim.Name);
            writer.Write(anim.DurationInTicks);
            writer.Write(anim.TicksPerSecond);
            writer.Write(anim.NodeAnimationChannelCount);
            for (int i = 0; i < anim.NodeAnimationChannelCount; i++)
            {
                NodeAnimationChannel channel = anim.NodeAnimationChannels[i];
                writer.Write(channel.NodeName);

                AssimpIOUtils.WriteArray(channel.PositionKeys, writer);
                AssimpIOUtils.WriteArray(channel.RotationKeys, writer);
                AssimpIOUtils.WriteArray(channel.ScalingKeys, writer);

                // Pre and post states go out as 4-byte ints.
                writer.Write((int)channel.PreState);
                writer.Write((int)channel.PostState);
            }
        }
        
    }
}
