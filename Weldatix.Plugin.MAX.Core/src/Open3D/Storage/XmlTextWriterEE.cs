/*
 * XML writer whose end-element calls always emit a full closing tag, never a self-closing one,
 * while an explicit full-end call writes only a newline.
 */
using System.Xml;

namespace Weldatix.Open3D.Storage
{	
	public class XmlTextWriterEE : XmlTextWriter
	{	
		public XmlTextWriterEE(string filename, System.Text.Encoding encoding) : base (filename, encoding)
		{
		}
		
		public override void WriteStartElement(string prefix, string localName, string ns)
		{
			base.WriteStartElement(prefix,localName,ns);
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
