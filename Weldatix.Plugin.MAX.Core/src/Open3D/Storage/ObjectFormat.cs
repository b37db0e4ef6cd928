/*
 * Describes a file format by a display text, a semicolon-separated extension list split into
 * Formats, and an arbitrary Tag. Equality and hashing use desc alone.
 */
using System;
using Autodesk.Max;



namespace Weldatix.Open3D.Storage
{
	public class ObjectFormat
	{
		public string desc;
		public string extensions;
		
		private string[] formats;
		public string[] Formats {
			get{return formats;}
		}
		
		public object Tag = null;
		
		public ObjectFormat()
		{
			desc = "";
			extensions = "";
			formats = new string[0];
		}
		
		public ObjectFormat(string desc, string extensions)
		{
			this.desc = desc;
			this.extensions = extensions;
			// "a;b" gives two entries and an empty string gives one empty entry. A null extensions
			// throws.
			formats = extensions.Split(new char[]{';'});
			
		}

		public ObjectFormat(string desc, string extensions, object tag)
		{
			this.desc = desc;
			this.extensions = extensions;
			formats = extensions.Split(new char[]{';'});			
			Tag = tag;
		}
		
		public override bool Equals(object obj)
		{
			if(obj==this) return true;
			ObjectFormat objF = obj as ObjectFormat;
			// Formats with the same desc compare equal even when their extensions or Tag differ,
			// consistent with GetHashCode.
			return (objF!=null && objF.desc==desc);
		}
		
		public override int GetHashCode() {
			return desc == null ? 0 : desc.GetHashCode();
		}
	}
}
