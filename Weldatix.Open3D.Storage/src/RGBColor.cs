/*
 * Plain records: RGBColor holds three float channels, and MaterialStorage pairs a name with
 * ambient and diffuse colors.
 */
using ULMathLib = Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
	public struct RGBColor
	{
		public float red;
		public float green;
		public float blue;

		public RGBColor(float red, float green, float blue)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
		}
	}

	public class MaterialStorage
	{
		public string Name;
		public RGBColor AmbientColor;
		public RGBColor DiffuseColor;
	}
}
