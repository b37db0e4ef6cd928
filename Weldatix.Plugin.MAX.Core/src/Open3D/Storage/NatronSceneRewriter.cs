/*
 * Copies a Natron project file line by line, replacing selected <Value> lines from the configured
 * properties. Before any writer node is seen, InputFile and lastFrame parameters get the frames
 * path and last frame index. After a Write1 or Write2 label, OutputFile, fps and frameRange get
 * the video path, frame rate and range. The writer state is never cleared, so every later
 * parameter counts as part of the writer.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage
{
	public class NatronSceneRewriter
	{
		private string inputNatronScenePath;
		
		private string inputFramesPath  = null;
		private string outputVideoPath  = null;
		private int framesCount = 0;
		private int fps = 30;
		
		public string InputFramesPath{
			get{return inputFramesPath;}
			set{inputFramesPath = value;}
		}

		public string OutputVideoPath{
			get{return outputVideoPath;}
			set{outputVideoPath = value;}
		}
		
		public int FramesCount {
			get {return framesCount;}
			set {framesCount = value;}}

		public int Fps {
			get {return fps;}
			set {fps = value;}
		}

		public NatronSceneRewriter(string inputNatronScenePath)
		{
			this.inputNatronScenePath = inputNatronScenePath;
		}

		public void WriteScene(string outputNatronScenePath)
		{
			using (StreamReader sr = new StreamReader(inputNatronScenePath))
			{
				using(StreamWriter sw = new StreamWriter(outputNatronScenePath))
				{
					String line;
					// Read lines from the file until the end of
					// the file is reached.
					bool isWriterSection = false;
					// Every branch writes the matched line itself first, then lets
					// ModifyFirstValueTag consume and rewrite the following lines up to the next
					// <Value>.
					while ((line = sr.ReadLine()) != null)
					{
						if(!isWriterSection && line.Contains("<Type>InputFile</Type>"))
						{
							sw.WriteLine(line);
							ModifyFirstValueTag(sr,sw,inputFramesPath);
						}
						else if(!isWriterSection && line.Contains("<Name>lastFrame</Name>"))
						{
							sw.WriteLine(line);
							// Frames are numbered from zero, so 120 frames give a last frame of
							// 119.
							ModifyFirstValueTag(sr,sw,((framesCount-1)).ToString());
						}
						else if(line.Contains("<Plugin_label>Write1</Plugin_label>") ||
						        line.Contains("<Plugin_label>Write2</Plugin_label>"))
						{
							sw.WriteLine(line);
							isWriterSection=true;
						}
						else if(isWriterSection && line.Contains("<Type>OutputFile</Type>"))
						{
							sw.WriteLine(line);
							ModifyFirstValueTag(sr,sw,outputVideoPath);
						}
						else if(isWriterSection && line.Contains("<Name>fps</Name>"))
						{
							sw.WriteLine(line);
							ModifyFirstValueTag(sr,sw,fps.ToString());
						}
						else if(isWriterSection && line.Contains("<Name>frameRange</Name>"))
						{
							sw.WriteLine(line);
							ModifyFirstValueTag(sr,sw,"0");
							// frameRange holds two consecutive <Value> lines, start and end, so
							// the helper is called twice; 120 frames give 0 and 119.
							ModifyFirstValueTag(sr,sw,(framesCount-1).ToString());
						}
						else
						    sw.WriteLine(line);
					}					
				}
			}
			
		}

		private void ModifyFirstValueTag(StreamReader sr, StreamWriter sw,string newValue)
		{
			String line;
			while ((line = sr.ReadLine()) != null)
			{
				if(line.Contains("<Value>"))
				{
					// Keeps whatever precedes the first '<', the indentation, so the rewritten
					// line lines up with the original. If the stream ends first, nothing is
					// replaced.
					string prefix = line.Substring(0,line.IndexOf('<'));
					sw.WriteLine(prefix + "<Value>"+newValue+ "</Value>");
					break;
				}
				else
					sw.WriteLine(line);
			}
		}
	}
}
