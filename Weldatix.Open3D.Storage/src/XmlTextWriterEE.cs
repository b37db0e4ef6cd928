/*
 * Changes XmlTextWriter end-element output. WriteEndElement always writes a full closing tag
 * instead of a self-closing one, while WriteFullEndElement only emits a newline as text.
 */
using System.Text;
using System.Xml;

namespace Weldatix.Open3D.Storage
{
    public class XmlTextWriterEE : XmlTextWriter
    {
        public XmlTextWriterEE(string filename, Encoding encoding) : base(filename, encoding) { }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            base.WriteStartElement(prefix, localName, ns);
        }
        public override void WriteFullEndElement()
        {
            base.WriteString("\n");
        }
        public override void WriteEndElement()
        {
            base.WriteFullEndElement();
        }
    }
}
