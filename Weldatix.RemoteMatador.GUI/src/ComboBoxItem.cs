using Weldatix.RemoteMatador.GUI.Multilanguage;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// An entry of the kit's ComboBox: the text shown and the object it stands for.
    /// </summary>
    public class ComboBoxItem
    {
        public string Text;
        public object Object;

        public ComboBoxItem(string text, object obj, bool translate)
        {
            Text = translate ? CultureManager.Main.GetString(text) : text;
            Object = obj;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
