// Stand-in for RhinoCommon (the Rhino host's .NET API): toolbar files. Open reads a toolbar (.rui) file
// as XML: each tool_bar_group element is a group, named by the text of its "text" child. Groups start
// hidden; a plug-in shows one by setting Visible.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Rhino.UI
{
    public class ToolbarGroup
    {
        public string Name { get; internal set; }
        public bool Visible { get; set; }
    }

    public class ToolbarFile
    {
        internal readonly List<ToolbarGroup> groups = new List<ToolbarGroup>();

        public string Path { get; internal set; }

        public ToolbarGroup GetGroup(string name)
        {
            return groups.Find(g => g.Name == name);
        }
    }

    public class ToolbarFileCollection
    {
        readonly List<ToolbarFile> files = new List<ToolbarFile>();

        public int Count { get { return files.Count; } }

        public ToolbarFile FindByPath(string path)
        {
            string full = System.IO.Path.GetFullPath(path);
            return files.Find(f => f.Path == full);
        }

        public ToolbarFile Open(string path)
        {
            ToolbarFile file = new ToolbarFile { Path = System.IO.Path.GetFullPath(path) };
            foreach (XElement g in XElement.Load(path).Descendants("tool_bar_group"))
                file.groups.Add(new ToolbarGroup { Name = ((string)g.Element("text") ?? "").Trim() });
            files.Add(file);
            return file;
        }
    }
}
