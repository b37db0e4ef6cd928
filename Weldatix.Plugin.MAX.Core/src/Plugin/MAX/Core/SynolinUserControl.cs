using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using Weldatix.Open3D.Storage;
using Weldatix.Plugin.MAX.Core.Converters;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// The "Synolin UI" panel: the Synolin folder (shown red while Synolin.exe is not in it), layers by node
    /// or by material, inverted UVs; Save keeps them in the exporter and writes its ini file.
    /// </summary>
    public class SynolinUserControl : UserControl
    {
        private TextBox synolinPath = new TextBox();
        private CheckBox layerByNode = new CheckBox();
        private CheckBox uvInverted = new CheckBox();
        private BoolColorConverter pathColor = new BoolColorConverter();

        public SynolinUserControl()
        {
            Exporter exporter = Exporter.Instance;

            synolinPath.Text = exporter.SynolinPath;
            synolinPath.TextChanged += delegate { ShowPathState(); };
            ShowPathState();
            layerByNode.Content = "One layer per node (otherwise one per material)";
            layerByNode.IsChecked = exporter.LayerByNode;
            uvInverted.Content = "Invert UV";
            uvInverted.IsChecked = exporter.UVMode == UVMode.Inverted;

            Button save = new Button();
            save.Content = "Save";
            save.Click += delegate
            {
                exporter.SynolinPath = synolinPath.Text;
                exporter.LayerByNode = layerByNode.IsChecked == true;
                exporter.UVMode = uvInverted.IsChecked == true ? UVMode.Inverted : UVMode.Original;
                exporter.Save();
            };

            StackPanel panel = new StackPanel();
            Label label = new Label();
            label.Content = Constants.programName + " folder";
            panel.Children.Add(label);
            panel.Children.Add(synolinPath);
            panel.Children.Add(layerByNode);
            panel.Children.Add(uvInverted);
            panel.Children.Add(save);
            Content = panel;
        }

        private void ShowPathState()
        {
            bool invalid = !SynolinAutoImport.VeriffySynolinPath(synolinPath.Text, true);
            synolinPath.Foreground = (Brush)pathColor.Convert(invalid, typeof(Brush), null, CultureInfo.InvariantCulture);
        }
    }
}
