/*
 * Reads a text scene file line by line, keeping the frame rate, the zoom factor and the camera
 * motion keys. Each camera channel's keys are converted from seconds to frame numbers and merged
 * into one LWKeyFrame per frame. Keys accumulate across Load calls, since frameList is never
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Weldatix.Open3D.Storage
{
	public class LWScene
	{
		int framePerSecond = -1;
		float zoomFactor = 1;

		Dictionary<int, LWKeyFrame> frameList = new Dictionary<int,LWKeyFrame>();
		public List<int> FrameNumberList
		{
			get 
			{
				// Quick sort on int
				List<int> keys = new List<int>(frameList.Keys);
				keys.Sort();
				return keys;
			}
		}
		public float FocalLength
		{
			get
			{
				// Scales linearly with the zoom factor: the default 1 gives 0.012 and 3.2 gives
				// 0.0384.
				return zoomFactor * 0.012f;
			}
		}
		public LWScene()
		{
		}
		/// <summary>
		/// Returns null on success or the exception text on any failure, such as a missing file or
		/// an unparsable number; keys read before the failure stay in frameList.
		/// </summary>
		public string Load(string path)
		{
			int lineCount = 0;
			try
			{                
				using (StreamReader r = new StreamReader(path))
				{					
					string line;
					string[] partExploded;
					while ((line = ReadLine(r, out partExploded, ref lineCount)) != null)
					{
						if (line.Contains("FramesPerSecond"))
						{
							framePerSecond = int.Parse(partExploded[1]);
						}
						else if (line.StartsWith("ZoomFactor"))
						{
							zoomFactor = float.Parse(partExploded[1], CultureInfo.InvariantCulture);
						}
						else if (line.Contains("CameraMotion"))
						{							
                            //CameraMotion (3 Channels) (3 Envelopes) (6 Channels)
                            line = ReadLine(r, out partExploded, ref lineCount);
							int nbMax = int.Parse(partExploded[1]);
							for (int nb = 0; nb < nbMax; nb++)
							{
								r.ReadLine(); // (3 Envelopes) (6 Channels)
								r.ReadLine(); // {Envelope}
								line = ReadLine(r, out partExploded, ref lineCount);
								int nbMax2 = int.Parse(partExploded[2]);
								for (int nb2 = 0; nb2 < nbMax2; nb2++)
								{
									line = ReadLine(r, out partExploded, ref lineCount);//    Key -54.2096 0 0 1 0                    
                                                              //  0 - X
                                                              //  1 - Y
                                                              //  2 - Z
                                                              //  3 - Heading
                                                              //  4 - Pitch
                                                              //  5 - Bank														
                                    int frameNr = (int)Math.Round(framePerSecond * float.Parse(partExploded[4], CultureInfo.InvariantCulture));
									// The frame number is round(framePerSecond × key time), e.g.
									// 30 fps and 0.5 s give frame 15; FramesPerSecond must come
									// before CameraMotion, or the rate is still -1.
									if (!frameList.ContainsKey(frameNr))
										frameList.Add(frameNr, new LWKeyFrame(frameNr));
									LWKeyFrame keyFrame = (LWKeyFrame)frameList[frameNr];
									float value = float.Parse(partExploded[3], CultureInfo.InvariantCulture);
									switch (nb)
									{
										case 0: keyFrame.position.x = value; break;
										case 1: keyFrame.position.y = value; break;
										case 2: keyFrame.position.z = -value; break;
										case 3: keyFrame.orientation.x = value; break;
										case 4: keyFrame.orientation.y = -value; break;
										case 5: keyFrame.orientation.z = value; break;
									}
								}
								r.ReadLine(); // BehaviorClamp
								r.ReadLine(); // Channel log->linear
							}
						}
					}
				}
				return null;
			}
			catch (Exception e)
			{
				return e.ToString();
			}
		}
		/// <summary>
		/// Splitting on single spaces keeps an empty token for each leading or repeated space, so
		/// Load's fixed token indexes depend on each line's exact spacing; a missing line yields an
		/// empty array.
		/// </summary>
		private string ReadLine(StreamReader sr, out string [] exploded, ref int lineNr)
		{
			lineNr++;
			string l = sr.ReadLine();
			if (l == null)
				exploded = new string[0];
			else
				exploded = l.Split(' ');
			return l;
		}

		/// <summary>
		/// The Dictionary indexer throws KeyNotFoundException for a frame with no key;
		/// FrameNumberList gives the valid arguments.
		/// </summary>
		public LWKeyFrame GetKeyFrame(int frame)
		{			
			return frameList[frame];
		}
	}
}
