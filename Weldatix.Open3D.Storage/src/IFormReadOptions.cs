/*
 * Contract for a read-options form: the caller sets an ObjectMesh for each assembly variant, calls
 * Init with the file and options, then Build, and reads CurrentObject.
 */
using System;
using System.Windows.Forms;

namespace Weldatix.Open3D.Storage
{
    public interface IFormReadOptions
    {
        ObjectMesh ObjectLayer { set; }
        ObjectMesh ObjectLayerRenamed { set; }
        ObjectMesh ObjectLayerDiffrentMap { set; }
        ObjectMesh ObjectMaterial { set; }

        ObjectMesh CurrentObject { get;}
        Form Form { get;}

        void Init(String filePath, ReadOptions options);
        void Build();
    }
}
