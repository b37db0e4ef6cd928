// Stand-in for UiViewModels (the 3ds Max host's UI action library): the CUI action bases and the host's
// action table. AddActions does what 3ds Max does when it loads a plug-in assembly: it makes one action
// of each action class in it and files it under its ActionText; classes that cannot be loaded here (those
// that need WPF, which Mono lacks) are reported on the prompt line and left out. Running a command action
// runs its Execute; running a dockable one opens its panel (the content it creates).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Max;
using UiViewModels.Actions;
using UiViewModels.Actions.DockStates;

namespace UiViewModels
{
    public static class ActionManagerUtils
    {
        private static Dictionary<string, IActionItem> actions = new Dictionary<string, IActionItem>();

        public static IActionItem FindAction(string actionText)
        {
            IActionItem item;
            return actions.TryGetValue(actionText, out item) ? item : null;
        }

        public static void AddAction(string actionText, IActionItem item)
        {
            actions[actionText] = item;
        }

        public static void AddActions(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
                GlobalInterface.Instance.COREInterface13.PushPrompt(assembly.GetName().Name + ": " + (e.Types.Length - types.Length) + " classes cannot be loaded");
            }
            foreach (Type type in types)
            {
                if (type.IsNested)
                    continue;
                try
                {
                    if (type.IsAbstract || !(typeof(CuiActionCommandAdapter).IsAssignableFrom(type) || typeof(CuiDockableContentAdapter).IsAssignableFrom(type)))
                        continue;
                    ActionItem item = new ActionItem(Activator.CreateInstance(type));
                    AddAction(item.ActionText, item);
                }
                catch (Exception e)
                {
                    GlobalInterface.Instance.COREInterface13.PushPrompt("Action " + type.Name + " cannot be loaded: " + (e.InnerException ?? e).Message);
                }
            }
        }
    }

    /// <summary>An action of the table: a command action or a dockable panel.</summary>
    public class ActionItem : IActionItem
    {
        private object adapter;

        /// <summary>The content of the open panel, for a dockable action that was run.</summary>
        public object Content;

        public ActionItem(object adapter) { this.adapter = adapter; }

        public string ActionText
        {
            get
            {
                CuiActionCommandAdapter command = adapter as CuiActionCommandAdapter;
                return command != null ? command.ActionText : ((CuiDockableContentAdapter)adapter).ActionText;
            }
        }

        public void Execute()
        {
            CuiActionCommandAdapter command = adapter as CuiActionCommandAdapter;
            if (command != null)
            {
                command.Execute(null);
                return;
            }
            CuiDockableContentAdapter dockable = (CuiDockableContentAdapter)adapter;
            Content = dockable.CreateDockableContent();
            GlobalInterface.Instance.COREInterface13.PushPrompt("Panel opened: " + dockable.WindowTitle);
        }
    }
}

namespace UiViewModels.Actions
{
    public abstract class CuiActionCommandAdapter
    {
        public abstract string ActionText { get; }
        public abstract string Category { get; }
        public abstract string InternalActionText { get; }
        public abstract string InternalCategory { get; }
        public abstract void Execute(object parameter);
    }

    public abstract class CuiDockableContentAdapter
    {
        public abstract string ActionText { get; }
        public abstract string Category { get; }
        public abstract string InternalCategory { get; }
        public abstract string WindowTitle { get; }
        public virtual bool DestroyOnClose { get { return false; } }
        public abstract Type ContentType { get; }
        public abstract object CreateDockableContent();
        public abstract Dock DockingModes { get; }
        public abstract bool IsMainContent { get; }
    }
}

namespace UiViewModels.Actions.DockStates
{
    [Flags]
    public enum Dock { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8 }
}
