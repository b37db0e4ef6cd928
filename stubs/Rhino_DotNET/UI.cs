// Stand-in for RMA.UI of Rhino_DotNET (the Rhino 4 host's .NET API): plug-in menus and toolbars. A plug-in
// menu is a WinForms MenuItem whose items the host clicks (PerformClick). Toolbar files are those of the
// RhinoCommon stand-in (RhinoApp.ToolbarFiles, read from .rui XML); a collection is named by its file name,
// its toolbars are the file's groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Rhino.UI;

namespace RMA.UI
{
    public class MRhinoPlugInMenu
    {
        public MRhinoPlugInMenu(string title)
        {
            Menu = new MenuItem(title);
        }

        /// <summary>Host's side: the menu as it stands in the menu bar.</summary>
        public MenuItem Menu { get; private set; }

        public void AppendString(string text, EventHandler handler)
        {
            Menu.MenuItems.Add(text, handler);
        }

        public void AppendSeparator()
        {
            Menu.MenuItems.Add("-");
        }
    }

    public interface IRhinoUiToolBar
    {
        bool IsToolBarVisible();
    }

    public interface IRhinoUiToolBarCollection
    {
        int FindToolBar(string name);
        IRhinoUiToolBar ToolBar(int index);
    }

    class ToolBar : IRhinoUiToolBar
    {
        internal ToolbarGroup group;
        public bool IsToolBarVisible() { return group.Visible; }
    }

    class ToolBarCollection : IRhinoUiToolBarCollection
    {
        internal ToolbarFile file;
        readonly List<ToolBar> found = new List<ToolBar>();

        /// <summary>The toolbar's index, -1 when the file has none of that name.</summary>
        public int FindToolBar(string name)
        {
            ToolbarGroup g = file.GetGroup(name);
            if (g == null)
                return -1;
            found.Add(new ToolBar { group = g });
            return found.Count - 1;
        }

        public IRhinoUiToolBar ToolBar(int index)
        {
            return index >= 0 && index < found.Count ? found[index] : null;
        }
    }

    public static class MRhinoUiToolBarManager
    {
        static readonly List<string> read = new List<string>();

        /// <summary>The open collection of that file path, or (byName) of that name; null when none is open.</summary>
        public static IRhinoUiToolBarCollection Collection(string pathOrName, bool byName)
        {
            string path = byName ? read.Find(p => Path.GetFileNameWithoutExtension(p) == pathOrName) : pathOrName;
            ToolbarFile file = path == null ? null : global::Rhino.RhinoApp.ToolbarFiles.FindByPath(path);
            return file == null ? null : new ToolBarCollection { file = file };
        }

        public static bool ReadFile(string path, bool bShow, bool bUpdateUI, bool bOnlyIfNotOpen)
        {
            if (!File.Exists(path))
                return false;
            if (!(bOnlyIfNotOpen && global::Rhino.RhinoApp.ToolbarFiles.FindByPath(path) != null))
                global::Rhino.RhinoApp.ToolbarFiles.Open(path);
            read.Add(path);
            return true;
        }

        public static int CollectionCount()
        {
            return global::Rhino.RhinoApp.ToolbarFiles.Count;
        }

        public static bool ShowToolBar(IRhinoUiToolBar toolbar, bool bShow, bool bRecalcLayout)
        {
            ((ToolBar)toolbar).group.Visible = bShow;
            return true;
        }
    }
}
