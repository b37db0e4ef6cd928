// Stand-in for RMA.Rhino of Rhino_DotNET (the Rhino 4 host's .NET API): the application (command line,
// commands run by name, plug-in menus), plug-ins, commands, file export and the profile. The host's side:
// MRhinoPlugIn.LoadPlugIn loads a plug-in assembly as Rhino does (its MRhinoPlugIn class and its
// MRhinoCommand classes; each reads its profile section, then OnLoadPlugIn); MRhinoApp.Exit ends the
// session (OnUnloadPlugIn, each writes its profile section). The profile, which Rhino keeps in the
// registry, is ApplicationData/McNeel/Rhinoceros/4.0/profile.xml. The command line and the command
// names it does not know are those of the RhinoCommon stand-in (one host, one command line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RMA.UI;

namespace RMA.Rhino
{
    public static class IRhinoCommand
    {
        public enum result
        {
            success = 0,
            cancel = 1,
            nothing = 2,
            failure = 3
        }
    }

    public static class IRhinoPlugIn
    {
        public enum plugin_load_time
        {
            load_plugin_when_needed = 2,
            load_plugin_at_startup = 3
        }
    }

    public interface IRhinoCommandContext
    {
        MRhinoDoc m_doc { get; }
        bool IsInteractive();
    }

    class CommandContext : IRhinoCommandContext
    {
        readonly bool interactive;

        public CommandContext(MRhinoDoc doc, bool interactive)
        {
            m_doc = doc;
            this.interactive = interactive;
        }

        public MRhinoDoc m_doc { get; private set; }
        public bool IsInteractive() { return interactive; }
    }

    /// <summary>Named strings in sections, kept in one file.</summary>
    public class MRhinoProfileContext
    {
        static string File_
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "4.0", "profile.xml"); }
        }

        readonly XElement root;

        internal MRhinoProfileContext()
        {
            root = File.Exists(File_) ? XElement.Load(File_) : new XElement("profile");
        }

        XElement Entry(string section, string entry, bool create)
        {
            XElement s = root.Elements("section").FirstOrDefault(e => (string)e.Attribute("name") == section);
            if (s == null && create)
                root.Add(s = new XElement("section", new XAttribute("name", section)));
            XElement v = s == null ? null : s.Elements("entry").FirstOrDefault(e => (string)e.Attribute("key") == entry);
            if (v == null && create)
                s.Add(v = new XElement("entry", new XAttribute("key", entry)));
            return v;
        }

        /// <summary>False, and value as it was, when nothing is stored under the entry.</summary>
        public bool LoadProfileString(string section, string entry, ref string value)
        {
            XElement v = Entry(section, entry, false);
            if (v == null)
                return false;
            value = v.Value;
            return true;
        }

        public bool SaveProfileString(string section, string entry, string value)
        {
            Entry(section, entry, true).Value = value ?? "";
            return true;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File_));
            root.Save(File_);
        }
    }

    public abstract class MRhinoCommand
    {
        public abstract Guid CommandUUID();
        public abstract string EnglishCommandName();
        public abstract IRhinoCommand.result RunCommand(IRhinoCommandContext context);

        public virtual void LoadProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
        }

        public virtual void SaveProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
        }
    }

    public abstract class MRhinoPlugInAttributes
    {
        public abstract string Address();
        public abstract string Country();
        public abstract string Email();
        public abstract string Fax();
        public abstract string Organization();
        public abstract string Phone();
        public abstract string UpdateURL();
        public abstract string Website();
    }

    public abstract class MRhinoPlugIn
    {
        internal static readonly List<MRhinoPlugIn> loaded = new List<MRhinoPlugIn>();
        internal readonly List<MRhinoCommand> commands = new List<MRhinoCommand>();

        public abstract Guid PlugInID();
        public abstract string PlugInName();
        public abstract string PlugInVersion();

        public virtual IRhinoPlugIn.plugin_load_time PlugInLoadTime()
        {
            return IRhinoPlugIn.plugin_load_time.load_plugin_when_needed;
        }

        /// <summary>1: loaded; 0 or -1: the plug-in is not loaded.</summary>
        public virtual int OnLoadPlugIn()
        {
            return 1;
        }

        public virtual void OnUnloadPlugIn()
        {
        }

        public virtual void LoadProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
        }

        public virtual void SaveProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
        }

        public bool InsertPlugInMenuToRhinoMenu(MRhinoPlugInMenu menu)
        {
            RhUtil.RhinoApp().Menus.Add(menu);
            return true;
        }

        public bool RemovePlugInMenuFromRhino(MRhinoPlugInMenu menu)
        {
            return RhUtil.RhinoApp().Menus.Remove(menu);
        }

        string Section { get { return "Plug-ins\\" + PlugInID().ToString("B"); } }
        string CommandSection(MRhinoCommand c) { return Section + "\\Commands\\" + c.EnglishCommandName(); }

        /// <summary>
        /// Host's side: loads the plug-in assembly at path: makes its plug-in class and its commands,
        /// reads their profile sections and calls OnLoadPlugIn. A plug-in loaded already is not made again.
        /// </summary>
        public static bool LoadPlugIn(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            if (loaded.Any(p => p.GetType().Assembly == assembly))
                return true;
            Type[] types = assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract).ToArray();
            Type plugInType = types.FirstOrDefault(t => typeof(MRhinoPlugIn).IsAssignableFrom(t));
            if (plugInType == null)
                return false;
            MRhinoPlugIn plugIn = (MRhinoPlugIn)Activator.CreateInstance(plugInType);
            foreach (Type t in types.Where(t => typeof(MRhinoCommand).IsAssignableFrom(t)))
                plugIn.commands.Add((MRhinoCommand)Activator.CreateInstance(t));
            MRhinoProfileContext pc = new MRhinoProfileContext();
            plugIn.LoadProfile(plugIn.Section, ref pc);
            foreach (MRhinoCommand c in plugIn.commands)
                c.LoadProfile(plugIn.CommandSection(c), ref pc);
            if (plugIn.OnLoadPlugIn() != 1)
            {
                RhUtil.RhinoApp().Print("Unable to load " + plugIn.PlugInName() + "\n");
                return false;
            }
            loaded.Add(plugIn);
            return true;
        }

        internal static void UnloadAll()
        {
            MRhinoProfileContext pc = new MRhinoProfileContext();
            foreach (MRhinoPlugIn plugIn in loaded)
            {
                plugIn.OnUnloadPlugIn();
                plugIn.SaveProfile(plugIn.Section, ref pc);
                foreach (MRhinoCommand c in plugIn.commands)
                    c.SaveProfile(plugIn.CommandSection(c), ref pc);
            }
            pc.Save();
            loaded.Clear();
        }

        internal static bool Export(MRhinoDoc doc, string filePath)
        {
            string ext = Path.GetExtension(filePath).TrimStart('.');
            IRhinoFileWriteOptions options = new MRhinoFileWriteOptions();
            foreach (MRhinoFileExportPlugIn exporter in loaded.OfType<MRhinoFileExportPlugIn>())
            {
                ArrayMRhinoFileType types = new ArrayMRhinoFileType();
                exporter.AddFileType(ref types, ref options);
                int index = types.types.FindIndex(t => string.Equals(t.extension, ext, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    return exporter.WriteFile(filePath, index, ref doc, ref options) == 1;
            }
            RhUtil.RhinoApp().Print("No export plug-in for " + filePath + "\n");
            return false;
        }
    }

    public abstract class MRhinoUtilityPlugIn : MRhinoPlugIn
    {
    }

    public interface IRhinoFileWriteOptions
    {
    }

    class MRhinoFileWriteOptions : IRhinoFileWriteOptions
    {
    }

    public class MRhinoFileType
    {
        internal readonly string extension;

        public MRhinoFileType(Guid plugin_id, string file_type_description, string file_type_extension)
        {
            extension = file_type_extension.TrimStart('.');
        }
    }

    public class ArrayMRhinoFileType
    {
        internal readonly List<MRhinoFileType> types = new List<MRhinoFileType>();

        public void Append(MRhinoFileType type)
        {
            types.Add(type);
        }
    }

    public abstract class MRhinoFileExportPlugIn : MRhinoPlugIn
    {
        public abstract void AddFileType(ref ArrayMRhinoFileType ext_list, ref IRhinoFileWriteOptions opts);

        /// <summary>1: written; 0 or -1: not.</summary>
        public abstract int WriteFile(string lpsFileName, int index, ref MRhinoDoc doc, ref IRhinoFileWriteOptions options);
    }

    public class MRhinoApp
    {
        internal MRhinoApp()
        {
            Menus = new List<MRhinoPlugInMenu>();
        }

        /// <summary>Host's side: the plug-in menus in Rhino's menu bar.</summary>
        public List<MRhinoPlugInMenu> Menus { get; private set; }

        /// <summary>Host's side: the result of the RMA command that RunScript ran last.</summary>
        public IRhinoCommand.result LastCommandResult { get; private set; }

        public void Print(string message)
        {
            global::Rhino.RhinoApp.Write(message);
        }

        /// <summary>
        /// Runs the command named by the script's first word on the active document ("_" dropped; a
        /// leading "-" runs it scripted). A name no RMA plug-in has goes to RhinoCommon's command line.
        /// </summary>
        public bool RunScript(string script)
        {
            string name = script.Trim().Split(' ')[0].TrimStart('_');
            bool interactive = !name.StartsWith("-");
            name = name.TrimStart('-').TrimStart('_');
            foreach (MRhinoPlugIn plugIn in MRhinoPlugIn.loaded)
                foreach (MRhinoCommand command in plugIn.commands)
                    if (string.Equals(command.EnglishCommandName(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        LastCommandResult = command.RunCommand(new CommandContext(MRhinoDoc.Of(global::Rhino.RhinoDoc.ActiveDoc), interactive));
                        return true;
                    }
            return global::Rhino.RhinoApp.RunScript(script, false);
        }

        /// <summary>
        /// Host's side: ends the session: the RMA plug-ins unload and write their profile, their menus go,
        /// then RhinoCommon's session ends (RhinoApp.Exit).
        /// </summary>
        public void Exit()
        {
            MRhinoPlugIn.UnloadAll();
            Menus.Clear();
            global::Rhino.RhinoApp.Exit();
        }
    }
}
