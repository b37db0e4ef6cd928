/*
 * Registers a Rhino file-export plug-in that adds an .o3d entry to Rhino's export file types. When
 * Rhino asks it to write, it passes the target path and document to a WriteFile object. The
 * boolean result of that call becomes Rhino's integer status code. Any exception is shown in a
 * message box and saved, as message plus stack trace, to error.txt beside the target file. A
 * second class supplies the plug-in's fixed descriptive attributes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RMA.Rhino;
using System.Collections.Generic;
using Weldatix.Export;

namespace ExportModel
{
    #region Export Rhino model plug-in

    public class ExportRhinoModelPlugIn : MRhinoFileExportPlugIn
    {
        // Plug-in ID
        // {2AAC24DC-D7C6-4798-8288-94D783FAE122}
        static readonly Guid m_plugInID = new Guid(0x2aac24dc, 0xd7c6, 0x4798, 0x82, 0x88, 0x94, 0xd7, 0x83, 0xfa, 0xe1, 0x22);

        public override void AddFileType(ref ArrayMRhinoFileType ext_list, ref IRhinoFileWriteOptions opts)
        {
            // Only one file type is appended, so WriteFile never reads its index argument.
            ext_list.Append(new MRhinoFileType(
            /* id */        new Guid(),
            /* name */      "Synolin Render (*.o3d)",       // This name appears in the list of file types
            /* extension */ "o3d"));
        }

        public override int WriteFile(string lpsFileName, int index, ref MRhinoDoc doc, ref IRhinoFileWriteOptions options)
        {
            try
            {
				WriteFile Writer = new WriteFile();

				// A true result maps to 1 and false to -1. The catch block returns 0, so a thrown
				// failure is told apart from a reported one.
				if (Writer.WriteToFile(lpsFileName, doc))
				{
					return 1;
				}
				else
				{
					return -1;
				}
            }
            catch (Exception ex)
            {
                // The dialog names the same error.txt path that the next line writes. If writing
                // that file throws, the exception escapes this catch.
                MessageBox.Show(String.Format("Error message: {0} for stack trace check {1}", ex.Message, Path.Combine(Path.GetDirectoryName(lpsFileName), "error.txt")), "File saving error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(lpsFileName), "error.txt"), ex.Message + ex.StackTrace);
                return 0;
            }
        }

        public override Guid PlugInID()
        {
            return m_plugInID;
        }

        public override string PlugInName()
        {
            return "Synolin O3d Export Plug-in";
        }

        public override string PlugInVersion()
        {
            return "1.4.0.0";
        }
    }

    #endregion

    #region Export Rhino model plug-in attributes

    /// <summary>
    /// Each override returns a constant string, so the attributes never change at run time.
    /// </summary>
    public class ExportRhinoModelPlugInAttributes : MRhinoPlugInAttributes
    {
        public override string Address()
        {
            return "Via Esempio 1, 00000 Sampletown";
        }
        public override string Country()
        {
            return "Italy";
        }
        public override string Email()
        {
            return "support@render-vendor.example";
        }
        public override string Fax()
        {
            return "+39 000 0000001";
        }
        public override string Organization()
        {
            return "IxteLio";
        }
        public override string Phone()
        {
            return "+39 000 0000000";
        }
        public override string UpdateURL()
        {
            return "http://render-vendor.example/download";
        }
        public override string Website()
        {
            return "http://render-vendor.example/";
        }
    }

    #endregion
}
