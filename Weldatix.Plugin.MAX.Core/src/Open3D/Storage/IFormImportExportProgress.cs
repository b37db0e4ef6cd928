/*
 * Declares two form contracts used when reading files. One form receives object-mesh layers
 * through setters, exposes its current object and Windows form, takes a path and read options in
 * Init, and has a Build step. The other shows progress, titles and messages and raises Abort.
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

        ObjectMesh CurrentObject { get; }
        Form Form { get; }
        void Init(string filePath, ReadOptions options);
        void Build();
    }

    public interface IFormImportExportProgress
    {
        event EventHandler Abort;
        void CloseForm();
        void SetMessage(string message);
        void SetProgessTitle(string progressTitle);
        void SetProgress(int percent);
        DialogResult ShowDialog();
        void Show();
    }
}
