// Stand-in for the user at the Rhino host (no RhinoCommon member): answers the modal dialogs that the
// plug-ins open with WinForms (message boxes, their own forms, the save-file and folder dialogs), so that
// a run needs nobody at the keyboard (under Xvfb, say). Each answer waits for the next dialog with its
// title. A timer of the thread that adds the answers looks for newly shown modal dialogs; a dialog with
// no answer waiting is cancelled. Shown lists the titles of the dialogs met.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Rhino.UI
{
    public static class UserAnswers
    {
        static readonly List<KeyValuePair<string, Action<Form>>> answers = new List<KeyValuePair<string, Action<Form>>>();
        static readonly HashSet<Form> seen = new HashSet<Form>();
        [ThreadStatic] static Timer timer;

        public static readonly List<string> Shown = new List<string>();

        /// <summary>The answer to the next dialog titled title.</summary>
        public static void Add(string title, Action<Form> answer)
        {
            answers.Add(new KeyValuePair<string, Action<Form>>(title, answer));
            if (timer == null)
            {
                timer = new Timer { Interval = 50 };
                timer.Tick += Tick;
                timer.Start();
            }
        }

        /// <summary>Answers left over are dropped, and the list of dialogs met is emptied.</summary>
        public static void Clear()
        {
            answers.Clear();
            Shown.Clear();
        }

        static void Tick(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!f.Modal || !f.Visible || seen.Contains(f))
                    continue;
                seen.Add(f);
                Shown.Add(f.Text);
                int i = answers.FindIndex(a => a.Key == f.Text);
                if (i < 0)
                {
                    f.DialogResult = DialogResult.Cancel;
                    return;
                }
                Action<Form> answer = answers[i].Value;
                answers.RemoveAt(i);
                answer(f);
                return;
            }
        }

        static IEnumerable<Control> All(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control d in All(k))
                    yield return d;
            }
        }

        /// <summary>Clicks the button with this text ("Yes", "OK", ...).</summary>
        public static Action<Form> Press(string buttonText)
        {
            return f => ((Button)All(f).First(c => c is Button && c.Text == buttonText)).PerformClick();
        }

        /// <summary>Types text into the control with this name, then clicks the button.</summary>
        public static Action<Form> Type(string controlName, string text, string buttonText)
        {
            return f =>
            {
                All(f).First(c => c.Name == controlName).Text = text;
                Press(buttonText)(f);
            };
        }

        /// <summary>Ticks or clears the check boxes named, then clicks the button.</summary>
        public static Action<Form> Check(IDictionary<string, bool> boxes, string buttonText)
        {
            return f =>
            {
                foreach (var box in boxes)
                    ((CheckBox)All(f).First(c => c.Name == box.Key)).Checked = box.Value;
                Press(buttonText)(f);
            };
        }

        /// <summary>In a save-file dialog: types the full file name and clicks Save.</summary>
        public static Action<Form> SaveAs(string fileName)
        {
            return f =>
            {
                All(f).First(c => c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                Press("Save")(f);
            };
        }

        /// <summary>In a folder dialog: opens the tree down to the folder, selects it and clicks OK.</summary>
        public static Action<Form> PickFolder(string folder)
        {
            return f =>
            {
                TreeView tree = (TreeView)All(f).First(c => c is TreeView);
                tree.SelectedNode = FindFolder(tree.Nodes, System.IO.Path.GetFullPath(folder).TrimEnd('/'));
                Press("OK")(f);
            };
        }

        static TreeNode FindFolder(TreeNodeCollection nodes, string folder)
        {
            foreach (TreeNode n in nodes)
            {
                string tag = n.Tag as string ?? "";
                if (tag == folder)
                    return n;
                if (tag == "Desktop://" || tag == "MyComputer://" || (tag.StartsWith("/") && (folder + "/").StartsWith(tag.TrimEnd('/') + "/")))
                {
                    n.Expand();
                    TreeNode found = FindFolder(n.Nodes, folder);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }
}
