/*
 * Samples one Assimp animation at a time given in seconds and produces one local transform matrix
 * per node channel. Time is converted to ticks and wrapped into the clip's duration. Positions are
 * interpolated linearly, rotations by slerp, and scaling is taken from the current key. Evaluate
 * must run before GetTransformations, and it keeps each channel's key indices between calls so
 * that forward playback resumes the key search where the last call stopped.
 */
using Assimp;
using log4net;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.AssimpLib
{
	public class AnimEvaluator
	{
		/// <summary>
		/// Last key index used for one channel: t0 for position, t1 for rotation, t2 for scaling.
		/// </summary>
		private class Tuple
		{
			public int t0, t1, t2;
		}

		private Assimp.Animation mAnim;
		private List<Tuple> mLastPositions = new List<Tuple>();
		private double mLastTime;
		private Assimp.Matrix4x4[] mTransforms;

		public AnimEvaluator(Assimp.Animation pAnim)
		{
			this.mAnim = pAnim;
			this.mLastTime = 0.0;
			this.mLastPositions = new List<Tuple>();
			// One entry per channel, so entry a always belongs to NodeAnimationChannels[a].
			for (int a = 0; a < pAnim.NodeAnimationChannelCount; ++a)
				this.mLastPositions.Add(new Tuple());
		}

		public void Evaluate(double pTime)
		{
			// A zero rate is treated as 25 ticks per second, so 2 seconds become 50 ticks.
			double ticksPerSecond = this.mAnim.TicksPerSecond != 0 ? this.mAnim.TicksPerSecond : 25.0;
			pTime *= ticksPerSecond;

			double time = 0;
			// A zero or negative duration leaves time at 0, which selects the first keys.
			// Otherwise time wraps, so 75 ticks in a 30-tick clip becomes 15.
			if (this.mAnim.DurationInTicks > 0.0)
			{
				time = pTime;
				while (time > this.mAnim.DurationInTicks)
					time -= this.mAnim.DurationInTicks;
			}

			this.mTransforms = new Assimp.Matrix4x4[this.mAnim.NodeAnimationChannelCount];
			for (int a = 0; a < this.mAnim.NodeAnimationChannelCount; ++a)
			{
				NodeAnimationChannel channel = this.mAnim.NodeAnimationChannels[a];

				Assimp.Vector3D presentPosition = new Assimp.Vector3D(0, 0, 0);
				if (0 < channel.PositionKeyCount)
				{
					// The search restarts from key 0 when time went backwards, for example after
					// wrapping, because the cached index may already lie past the new time.
					int frame = (time >= this.mLastTime) ? this.mLastPositions[a].t0 : 0;
					while (frame < channel.PositionKeyCount - 1)
					{
						if (time < channel.PositionKeys[frame + 1].Time)
						{
							break;
						}

						frame++;
					}

					// After the last key, the next key wraps to the first. With keys at 0, 10 and
					// 20 in a 30-tick clip and time 25, frame is 2, diffTime is -20 + 30 = 10 and
					// factor is 0.5.
					int nextFrame = (frame + 1) % channel.PositionKeyCount;

					VectorKey key = channel.PositionKeys[frame];
					VectorKey nextKey = channel.PositionKeys[nextFrame];
					double diffTime = nextKey.Time - key.Time;
					if (diffTime < 0.0)
						diffTime += this.mAnim.DurationInTicks;

					if (diffTime > 0.0)
					{
						float factor = (float)((time - key.Time) / diffTime);
						presentPosition = key.Value + (nextKey.Value - key.Value) * factor;
					}
					else
					{
						presentPosition = key.Value;
					}
					this.mLastPositions[a].t0 = frame;
				}

				Assimp.Quaternion presentRotation = new Assimp.Quaternion(1, 0, 0, 0);
				if (channel.RotationKeyCount > 0)
				{
					int frame = time >= this.mLastTime ? this.mLastPositions[a].t1 : 0;
					while (frame < channel.RotationKeyCount - 1)
					{
						if (time < channel.RotationKeys[frame + 1].Time)
						{
							break;
						}

						frame++;
					}

					int nextFrame = (frame + 1) % channel.RotationKeyCount;

					QuaternionKey key = channel.RotationKeys[frame];
					QuaternionKey nextKey = channel.RotationKeys[nextFrame];
					double diffTime = nextKey.Time - key.Time;
					if (diffTime < 0.0)
						diffTime += this.mAnim.DurationInTicks;

					if (diffTime > 0.0)
					{
						float factor = (float)((time - key.Time) / diffTime);
						presentRotation = Assimp.Quaternion.Slerp(key.Value, nextKey.Value, factor);
					}
					else
					{
						presentRotation = key.Value;
					}
					this.mLastPositions[a].t1 = frame;
				}

				Vector3D presentScaling = new Vector3D(1, 1, 1);
				if (channel.ScalingKeyCount > 0)
				{
					int frame = time >= this.mLastTime ? this.mLastPositions[a].t2 : 0;
					while (frame < channel.ScalingKeyCount - 1)
					{
						if (time < channel.ScalingKeys[frame + 1].Time)
						{
							break;
						}

						frame++;
					}

					// Scaling steps from key to key without blending.
					presentScaling = channel.ScalingKeys[frame].Value;
					this.mLastPositions[a].t2 = frame;
				}

				Assimp.Matrix4x4 mat = this.mTransforms[a];
				// Rotation fills the upper 3x3, each of its columns is multiplied by the matching
				// scale axis, and the translation fills the fourth column.
				mat = new Assimp.Matrix4x4(presentRotation.GetMatrix());
				mat.A1 *= presentScaling.X; mat.B1 *= presentScaling.X; mat.C1 *= presentScaling.X;
				mat.A2 *= presentScaling.Y; mat.B2 *= presentScaling.Y; mat.C2 *= presentScaling.Y;
				mat.A3 *= presentScaling.Z; mat.B3 *= presentScaling.Z; mat.C3 *= presentScaling.Z;
				mat.A4 = presentPosition.X; mat.B4 = presentPosition.Y; mat.C4 = presentPosition.Z;

				this.mTransforms[a] = mat;
			}
			this.mLastTime = time;
		}

		/// <summary>
		/// Returns the array from the last Evaluate, which is null before the first call. Each
		/// Evaluate allocates a new array, so arrays handed out earlier keep their values.
		/// </summary>
		public Assimp.Matrix4x4[] GetTransformations()
		{
			return this.mTransforms;
		}
	}
}
