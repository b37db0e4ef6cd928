/*
 * Declares an empty public ExSkeleton class with no members.
 */
using Autodesk.Max;

namespace Weldatix.Plugin.MAX.Core
{
	public class ExSkeleton
	{
	}
}
