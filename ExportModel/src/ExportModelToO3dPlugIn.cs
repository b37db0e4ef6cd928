using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using Rhino;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.DocObjects;

using RMA.Rhino;
using RMA.OpenNURBS;
using Weldatix.Export;

namespace ExportModel
{
  ///<summary>
  /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
  /// class. DO NOT create instances of this class yourself. It is the
  /// responsibility of Rhino to create an instance of this class.</para>
  ///</summary>
  public class ExportModelToO3dPlugIn : Rhino.PlugIns.FileExportPlugIn
  {
    public ExportModelToO3dPlugIn()
    {
      // Rhino creates the single instance, so the constructor is the one place Instance gets set.
      Instance = this;
    }

    ///<summary>Gets the only instance of the ExportModelToO3dPlugIn plug-in.</summary>
    public static ExportModelToO3dPlugIn Instance
    {
      get;
      private set;
    }

    protected override FileTypeList AddFileTypes(FileWriteOptions options)
    {
      FileTypeList filetypes = new FileTypeList();
      // The description is what the export dialog lists; the extension is given without a dot.
      filetypes.AddFileType("Synolin Render (*.o3d)", "o3d");
      return filetypes;
    }

    protected override WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
    {
      try
      {

        IntPtr doc_ptr = Rhino.Runtime.Interop.NativeRhinoDocPointer(doc);

        // Wraps the same native document for the Rhino_DotNet exporter, which takes an MRhinoDoc
        // rather than a RhinoDoc.
        MRhinoDoc docr = MRhinoDoc.WrapNativePointer(doc_ptr, false, false);

        WriteFile o3dexporter = new WriteFile();

        Boolean exportSuccess = o3dexporter.WriteToFile(filename, docr);
        if (exportSuccess)
        {
          return WriteFileResult.Success;
        }
      }
      catch (Exception e)
      {
        System.Windows.Forms.MessageBox.Show(string.Format("Error message: {0} for stack trace check {1}",
          e.Message, Path.Combine(System.IO.Path.GetDirectoryName(filename), "error.txt")),
          "File saving error!",
          MessageBoxButtons.OK,
          MessageBoxIcon.Hand);
        // The file sits beside the target and is overwritten on each failed export, so it only
        // holds the latest error.
        System.IO.File.WriteAllText(Path.Combine(System.IO.Path.GetDirectoryName(filename), "error.txt"),
          e.Message + e.StackTrace);
      }

      // Reached when WriteToFile returns false or when an exception was caught, so both kinds of
      // failure give Rhino the same result.
      return WriteFileResult.Failure;

    }
  }
}
