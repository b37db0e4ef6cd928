using System.Windows.Forms;

namespace Weldatix.Window.Forms
{
    /// <summary>
    /// Inspector window: the controls known to Inspector on the left; picking one makes it the
    /// selected control and lists the stack that created it on the right.
    /// </summary>
    public class FormInspector : Form
    {
        private readonly InspectorForm form;
        private readonly ListBox listControls = new ListBox();
        private readonly ListBox listStack = new ListBox();

        public FormInspector(Control owner, InspectorForm form)
        {
            this.form = form;
            this.Owner = owner.FindForm();
            this.Text = "Inspector";
            this.Size = new System.Drawing.Size(600, 400);

            listControls.Dock = DockStyle.Left;
            listControls.Width = 250;
            listStack.Dock = DockStyle.Fill;
            lock (Inspector.Singleton.entries)
            {
                foreach (var entry in Inspector.Singleton.entries)
                    listControls.Items.Add(entry.control);
            }
            listControls.SelectedIndexChanged += (s, e) =>
            {
                Inspector.Singleton.Selected = listControls.SelectedItem;
                listStack.Items.Clear();
                var entry = Inspector.Singleton.Find(listControls.SelectedItem);
                if (entry != null && entry.stackFrames != null)
                    listStack.Items.AddRange(entry.stackFrames);
            };
            this.Controls.Add(listStack);
            this.Controls.Add(listControls);
        }
    }
}
