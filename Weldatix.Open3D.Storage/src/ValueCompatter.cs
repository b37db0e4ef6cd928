/*
 * Holds no state; Add takes a byte array and an index.
 */
namespace Weldatix.Open3D.Storage
{
	public class ValueCompatter
	{
		public ValueCompatter()
		{
		}
		
		public void Add(byte[] val, int idx)
		{
			
		}
	}
}
