// Stand-in for RhinoCommon (the Rhino host's .NET API): plug-ins, commands and their persistent settings.
// PlugIn.LoadPlugIn does the loader's work: it loads the assembly, makes its one PlugIn class and each
// of its Command classes, reads the plug-in's settings and calls OnLoad. Settings are kept per plug-in
// in SettingsDirectory/settings.xml (the plug-in's keys, and each command's keys under its name),
// written by SaveSettings and when the session ends (RhinoApp.Exit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Rhino.Commands;
using Rhino.FileIO;

namespace Rhino
{
    public class PersistentSettings
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> Keys { get { return values.Keys; } }

        public string GetString(string key)
        {
            string value;
            if (!values.TryGetValue(key, out value))
                throw new KeyNotFoundException(key);
            return value;
        }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void SetString(string key, string value)
        {
            values[key] = value;
        }

        public bool GetBool(string key)
        {
            return bool.Parse(GetString(key));
        }

        public void SetBool(string key, bool value)
        {
            values[key] = value.ToString();
        }

        internal XElement ToXml(XName name)
        {
            XElement e = new XElement(name);
            foreach (var kv in values)
                e.Add(new XElement("entry", new XAttribute("key", kv.Key), kv.Value));
            return e;
        }

        internal void FromXml(XElement e)
        {
            if (e != null)
                foreach (XElement entry in e.Elements("entry"))
                    values[(string)entry.Attribute("key")] = entry.Value;
        }
    }
}

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime
    {
        AtStartup = 1,
        WhenNeeded = 2
    }

    public enum LoadReturnCode
    {
        Success = 1,
        ErrorShowDialog = 0
    }

    public enum LoadPlugInResult
    {
        Success = 0,
        SuccessAlreadyLoaded = 1,
        ErrorUnknown = 2
    }

    public abstract class PlugIn
    {
        internal static readonly List<PlugIn> loaded = new List<PlugIn>();
        internal readonly List<Command> commands = new List<Command>();

        protected PlugIn()
        {
            Settings = new PersistentSettings();
        }

        public Guid Id { get { return GetType().GUID; } }
        public string Name { get { return GetType().Assembly.GetName().Name; } }
        public PersistentSettings Settings { get; private set; }

        public virtual PlugInLoadTime LoadTime { get { return PlugInLoadTime.WhenNeeded; } }

        /// <summary>ApplicationData/McNeel/Rhinoceros/8.0/Plug-ins/Name (Id).</summary>
        public string SettingsDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "McNeel", "Rhinoceros", "8.0", "Plug-ins", Name + " (" + Id + ")");
            }
        }

        string SettingsFile { get { return Path.Combine(SettingsDirectory, "settings.xml"); } }

        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        protected virtual void OnShutdown()
        {
        }

        internal void Shutdown()
        {
            OnShutdown();
        }

        public void SaveSettings()
        {
            XElement root = Settings.ToXml("settings");
            foreach (Command command in commands)
            {
                XElement c = command.Settings.ToXml("command");
                c.Add(new XAttribute("name", command.EnglishName));
                root.Add(c);
            }
            Directory.CreateDirectory(SettingsDirectory);
            root.Save(SettingsFile);
        }

        void LoadSettings()
        {
            if (!File.Exists(SettingsFile))
                return;
            XElement root = XElement.Load(SettingsFile);
            Settings.FromXml(root);
            foreach (Command command in commands)
                foreach (XElement c in root.Elements("command"))
                    if ((string)c.Attribute("name") == command.EnglishName)
                        command.Settings.FromXml(c);
        }

        /// <summary>
        /// Loads the plug-in assembly at path: makes its PlugIn class and its commands, reads the
        /// settings and calls OnLoad. A plug-in that is loaded already is not made again.
        /// </summary>
        public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
        {
            plugInId = Guid.Empty;
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (PlugIn p in loaded)
                if (p.GetType().Assembly == assembly)
                {
                    plugInId = p.Id;
                    return LoadPlugInResult.SuccessAlreadyLoaded;
                }
            Type plugInType = null;
            List<Type> commandTypes = new List<Type>();
            foreach (Type t in assembly.GetTypes())
            {
                if (t.IsAbstract || !t.IsPublic)
                    continue;
                if (typeof(PlugIn).IsAssignableFrom(t))
                    plugInType = t;
                else if (typeof(Command).IsAssignableFrom(t))
                    commandTypes.Add(t);
            }
            if (plugInType == null)
                return LoadPlugInResult.ErrorUnknown;

            PlugIn plugIn = (PlugIn)Activator.CreateInstance(plugInType);
            foreach (Type t in commandTypes)
            {
                plugIn.commands.Add((Command)Activator.CreateInstance(t));
            }
            plugIn.LoadSettings();
            string errorMessage = "";
            if (plugIn.OnLoad(ref errorMessage) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine("Unable to load " + plugIn.Name + ": " + errorMessage);
                return LoadPlugInResult.ErrorUnknown;
            }
            loaded.Add(plugIn);
            plugInId = plugIn.Id;
            return LoadPlugInResult.Success;
        }

    }

    public enum WriteFileResult
    {
        Success = 1,
        Failure = 2
    }

    public class FileTypeList
    {
        readonly List<string> extensions = new List<string>();

        /// <summary>The description is what Rhino's file dialog would show; the stand-in has none.</summary>
        public int AddFileType(string description, string extension)
        {
            extensions.Add(extension.TrimStart('.').ToLowerInvariant());
            return extensions.Count - 1;
        }

        internal int IndexOf(string extension)
        {
            return extensions.IndexOf(extension.ToLowerInvariant());
        }
    }

    public abstract class FileExportPlugIn : PlugIn
    {
        protected abstract FileTypeList AddFileTypes(FileWriteOptions options);
        protected abstract WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options);

        internal FileTypeList FileTypes(FileWriteOptions options)
        {
            return AddFileTypes(options);
        }

        internal WriteFileResult Write(string filename, int index, RhinoDoc doc, FileWriteOptions options)
        {
            return WriteFile(filename, index, doc, options);
        }
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1
    }

    public abstract class Command
    {
        protected Command()
        {
            Settings = new PersistentSettings();
        }

        public abstract string EnglishName { get; }
        public PersistentSettings Settings { get; private set; }

        /// <summary>The result of the command that RhinoApp.RunScript ran last.</summary>
        public static Result LastCommandResult { get; internal set; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }
    }
}

namespace Rhino.Runtime
{
    public static class Interop
    {
        static readonly Dictionary<RhinoDoc, GCHandle> handles = new Dictionary<RhinoDoc, GCHandle>();

        /// <summary>
        /// The stand-in's "native" document pointer: a GCHandle of the RhinoDoc, so that a stand-in of
        /// the native API can get the document back with GCHandle.FromIntPtr(pointer).Target.
        /// </summary>
        public static IntPtr NativeRhinoDocPointer(RhinoDoc doc)
        {
            GCHandle h;
            if (!handles.TryGetValue(doc, out h))
                handles[doc] = h = GCHandle.Alloc(doc);
            return GCHandle.ToIntPtr(h);
        }
    }
}
