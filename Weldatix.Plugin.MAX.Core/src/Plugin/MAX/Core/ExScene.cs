/*
 * Tests whether a node's transform changes across the scene's animation range. CheckForAnimation
 * samples the node's world matrix once per frame and splits each sample into translation, rotation
 * and scale. It compares each part with the first frame, using EqualPoint3 and the shared
 * ALMOST_ZERO tolerance. It reports a flag for each part through its ref arguments and returns
 * whether any part moved.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Max;


namespace Weldatix.Plugin.MAX.Core
{
	public class ExScene
	{
		/// <summary>
		/// Absolute per-component tolerance shared by both comparisons below; it is a mutable
		/// static, so changing it affects every later call.
		/// </summary>
		public static float ALMOST_ZERO = 0.001f;

		/// <summary>
		/// Points are equal when no axis differs by more than ALMOST_ZERO: (1,2,3) against
		/// (1.0005,2,3) is equal, against (1.002,2,3) is not, and a difference of exactly the
		/// tolerance still counts as equal.
		/// </summary>
		public static bool EqualPoint3(IPoint3 p1, IPoint3 p2)
		{
			if ( Math.Abs( p1.X - p2.X ) > ALMOST_ZERO ) return false;
			else if ( Math.Abs( p1.Y - p2.Y ) > ALMOST_ZERO ) return false;
			else if ( Math.Abs( p1.Z - p2.Z ) > ALMOST_ZERO ) return false;
			else return true;
		}

		public static bool CheckForAnimation(IINode node, ref bool bPos, ref bool bRot, ref bool bScale)
		{
			// Start and end are tick values and the loop includes end, so a 0 to 3200 range at 160
			// ticks per frame gives 21 samples; when start equals end there is a single sample and
			// the result is false.
			int start = ExTools.GetCOREInterface().AnimRange.Start;
			int end = ExTools.GetCOREInterface().AnimRange.End;
			int t;
			int ticksPerFrame = ExTools.GetTicksPerFrame();
			IMatrix3 tm;
		
			IAffineParts ap = ExTools.new_AffineParts();
			IPoint3 firstPos = ExTools.new_Point3(0,0,0);
		
			float fAngle = 0;
			float fFirstAngle = 0;

			IPoint3 firstAxis = ExTools.new_Point3(0,0,0);
			IPoint3 axis = ExTools.new_Point3(0,0,0);

			IPoint3 firstScale = ExTools.new_Point3(0, 0, 0);

			// The flags are cleared here, so whatever the caller passes in is ignored.
			bPos = bRot = bScale = false;
		
			GCHandle axisGCHandle;
			// AngAxisFromQ writes the angle through a raw pointer, so fAngle is boxed into a
			// pinned object whose address stays fixed, and each new angle is read back through
			// Target.
			axisGCHandle = GCHandle.Alloc(fAngle, GCHandleType.Pinned);

			for ( t=start; t<=end; t+=ticksPerFrame )
			{
				tm = node.GetNodeTM( t, null );
				IMatrix3 parentTM = node.GetParentTM(t);
				parentTM.Invert();
				IMatrix3 localTM = tm.Multiply(parentTM);

				// The world matrix tm is decomposed, so motion inherited from a parent also counts
				// as animation.
				ExTools.Interface.DecompAffine( tm, ap );

				ExTools.Interface.AngAxisFromQ( ap.Q, axisGCHandle.AddrOfPinnedObject(), axis );
				fAngle = (float)axisGCHandle.Target;

				if ( t == start )
				{
					firstPos = ap.T;
					fFirstAngle = fAngle;
					// The axis is copied because the same axis point is written again on every
					// later sample.
					firstAxis = ExTools.new_Point3(axis.X, axis.Y, axis.Z);
					firstScale = ap.K;
				}
				else
				{
					if ( !bPos )
					{
						if ( !EqualPoint3( ap.T, firstPos ) )
						{
							bPos = true;
						}
					}

					if ( !bRot )
					{
						if ( Math.Abs(fAngle-fFirstAngle) > ALMOST_ZERO )
						{
							bRot = true;
						}
						else if ( !EqualPoint3( axis, firstAxis ) )
						{
							bRot = true;
						}
					}

					if ( !bScale )
					{
						if ( !EqualPoint3( ap.K, firstScale ) )
						{
							bScale = true;
						}
					}
				}

				// Once all three flags are set no further sample can change the result, so
				// sampling stops early.
				if ( bPos && bRot && bScale )
				{
					break;
				}
			}

			axisGCHandle.Free();

			return ( bPos || bRot || bScale );
		}
	}
}
