// Stand-in for RhinoCommon (the Rhino host's .NET API): the document and the application. A document
// holds its layers (one "Default" layer to start with), its objects and their selection, its unit system
// and the path it was saved to; Export hands it to the loaded file-export plug-in of the file's
// extension. RhinoApp is the command line (written to the console and kept as history), runs commands
// of the loaded plug-ins by name, keeps the open toolbar files, and ends the session (Exit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rhino.Commands;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Angstroms = 12,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Kilometers = 5,
        Inches = 8,
        Feet = 9,
        Miles = 10,
        Decimeters = 14,
        Dekameters = 15,
        Hectometers = 16,
        Yards = 19
    }

    public class RhinoDoc
    {
        RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable();
            Layers.Add("Default", System.Drawing.Color.Black);
            ModelUnitSystem = UnitSystem.Millimeters;
        }

        /// <summary>The document that commands run on.</summary>
        public static RhinoDoc ActiveDoc { get; set; }

        /// <summary>A new, empty document, which becomes the active one.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        public ObjectTable Objects { get; private set; }
        public LayerTable Layers { get; private set; }
        public UnitSystem ModelUnitSystem { get; set; }

        /// <summary>The file the document was saved to; null while it is unsaved.</summary>
        public string Path { get; set; }

        /// <summary>
        /// Writes the document through the loaded file-export plug-in that lists the file's extension.
        /// </summary>
        public bool Export(string filePath)
        {
            string ext = System.IO.Path.GetExtension(filePath).TrimStart('.');
            FileWriteOptions options = new FileWriteOptions();
            foreach (PlugIn plugIn in PlugIn.loaded)
            {
                FileExportPlugIn exporter = plugIn as FileExportPlugIn;
                if (exporter == null)
                    continue;
                int index = exporter.FileTypes(options).IndexOf(ext);
                if (index >= 0)
                    return exporter.Write(filePath, index, this, options) == WriteFileResult.Success;
            }
            RhinoApp.WriteLine("No export plug-in for " + filePath);
            return false;
        }
    }

    public static class RhinoApp
    {
        static readonly StringBuilder history = new StringBuilder();
        static ToolbarFileCollection toolbarFiles = new ToolbarFileCollection();

        public static string CommandHistoryWindowText { get { return history.ToString(); } }
        public static ToolbarFileCollection ToolbarFiles { get { return toolbarFiles; } }

        public static void Write(string message)
        {
            Console.Write(message);
            history.Append(message);
        }

        public static void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }

        /// <summary>
        /// Runs the command named by the script's first word on the active document. A leading "_"
        /// (English name) is dropped; a leading "-" runs it scripted instead of interactive. False when
        /// no loaded plug-in has the command.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = script.Trim().Split(' ')[0];
            RunMode mode = RunMode.Interactive;
            name = name.TrimStart('_');
            if (name.StartsWith("-"))
            {
                mode = RunMode.Scripted;
                name = name.Substring(1).TrimStart('_');
            }
            if (echo)
                WriteLine("Command: " + script);
            foreach (PlugIn plugIn in PlugIn.loaded)
                foreach (Command command in plugIn.commands)
                    if (string.Equals(command.EnglishName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        Command.LastCommandResult = command.Run(RhinoDoc.ActiveDoc, mode);
                        return true;
                    }
            WriteLine("Unknown command: " + name);
            return false;
        }

        /// <summary>
        /// Ends the session: each plug-in shuts down and its settings are saved; the plug-ins, the
        /// toolbar files and the command history are gone afterwards.
        /// </summary>
        public static void Exit()
        {
            foreach (PlugIn plugIn in PlugIn.loaded)
            {
                plugIn.Shutdown();
                plugIn.SaveSettings();
            }
            PlugIn.loaded.Clear();
            toolbarFiles = new ToolbarFileCollection();
            history.Length = 0;
        }
    }
}
