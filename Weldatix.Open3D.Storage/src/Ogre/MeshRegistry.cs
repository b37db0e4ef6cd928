/*
 * Loads Ogre mesh and skeleton files through Axiom and caches the result in static dictionaries
 * that every instance shares, keyed by file name and by folder. On the first request for a folder,
 * GetMesh reads every skeleton file there, then every mesh file. The requested mesh comes from the
 * caller's stream and its siblings come from disk. Only meshes that carry bone assignments are
 * kept, and each is bound to the skeleton. Later requests return the stored list without reading
 * the disk or the stream.
 */
using Axiom.Animating;
using Axiom.Core;
using Axiom.Serialization;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace Weldatix.Open3D.Storage.Ogre
{
    class MeshRegistry
    {
        class Info
        {
            public List<Axiom.Core.Mesh> meshList = new List<Mesh>();
            public Axiom.Animating.Skeleton skeleton;
        }
        static Dictionary<string, Info> meshLoaded = new Dictionary<string, Info>();
        static Dictionary<string, Info> folderLoaded = new Dictionary<string, Info>();
        static bool init = false;
        private string filePath;

        public Axiom.Core.Mesh[] GetMesh(string filePath,Stream reader)
        {
            Info info = null;
            string meshName = System.IO.Path.GetFileName(filePath);
            string folder = Path.GetDirectoryName(filePath);
            // A load happens only when both keys are missing, so another file from an already
            // loaded folder is never read itself.
            if (!meshLoaded.ContainsKey(meshName) && !folderLoaded.ContainsKey(folder))
            {
           
                string name = System.IO.Path.GetFileNameWithoutExtension(filePath);
                info = new Info();
                // Skeletons are read in their own pass before any mesh, so each mesh can be bound
                // whatever the directory order is. With several skeleton files the last one read
                // wins, and with none the skeleton stays null.
                foreach (FileInfo file in new DirectoryInfo(Path.GetDirectoryName(filePath)).GetFiles())
                {
                    if (file.Extension.ToLower() == ".skeleton")
                    {
                        
                        // Named after the requested file, not after the skeleton file.
                        info.skeleton = new Axiom.Animating.Skeleton(null, name, 0, "Model");
                        OgreSkeletonSerializer skeletonSerializer = new OgreSkeletonSerializer();

                        using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            skeletonSerializer.ImportSkeleton(fs, info.skeleton);
                        }
                    }
                }

                foreach (FileInfo file in new DirectoryInfo(Path.GetDirectoryName(filePath)).GetFiles())
                {
                    if (file.Extension.ToLower() == ".mesh")
                    {
                        var m = MeshManager.Instance.CreateManual(Path.GetFileNameWithoutExtension(file.FullName), "Model", null);
                        MeshSerializer ser = new MeshSerializer();

                        // The names are compared without extension and ignoring case. The matching
                        // mesh is read from the caller's stream, which is consumed here.
                        if(Path.GetFileNameWithoutExtension(filePath).ToLower()== Path.GetFileNameWithoutExtension(file.FullName).ToLower())
                            ser.ImportMesh(reader, m);
                        else
                        {
                            using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                ser.ImportMesh(fs, m);
                            }
                        }
                        
                        // Meshes without bone assignments are still imported but are left out of
                        // the result.
                        if(m.BoneAssignmentList.Count > 0)
                        {
                            info.meshList.Add(m);
                            m.NotifySkeleton(info.skeleton);
                        }
                    }
                }
                
                meshLoaded[meshName] = info;
                folderLoaded[folder] = info;
            }
            else
            {
                info = meshLoaded.ContainsKey(meshName) ? meshLoaded[meshName] : folderLoaded[folder];
                // Stores the name as well, so a sibling first served through the folder entry hits
                // meshLoaded directly next time.
                meshLoaded[meshName] = info;
            }

            return info.meshList.ToArray();
        }
    }
}
