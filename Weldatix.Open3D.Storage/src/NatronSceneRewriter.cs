/*
 * Copies a Natron project file line by line, replacing the values of selected parameters. Before
 * the first Write1 or Write2 node label it sets the input frames path and last frame, and after it
 * the output path, fps and frame range. Each match copies the matching line and hands the shared
 * reader and writer to ModifyFirstValueTag, which rewrites the next Value line. A null path or a
 * count of -1 leaves that parameter as found.
 */
using System.IO;

namespace Weldatix.Open3D.Storage
{
    public class NatronSceneRewriter
    {
        private string inputFramesPath = null;
        public string InputFramesPath
        {
            get { return inputFramesPath; }
            set { inputFramesPath = value; }
        }
        private string inputNatronScenePath;
        private string outputVideoPath = null;
        public string OutputVideoPath {
            get { return outputVideoPath; }
            set { outputVideoPath = value; }
        }
		/// <summary>
		/// -1 means unset. When set, the written last frame is framesCount - 1, so 100 frames give
		/// frames 0 through 99.
		/// </summary>
		private int framesCount = -1;
		public int FramesCount {
			get { return framesCount; }
			set { framesCount = value; }
        }
		private int fps = -1;
		public int Fps {
			get { return fps; }
			set { fps = value; }
        }
        public NatronSceneRewriter(string inputNatronScenePath)
        {
            this.inputNatronScenePath = inputNatronScenePath;
        }
        /// <summary>
        /// Reads the scene given to the constructor and writes the result to outputNatronScenePath;
        /// every other line is copied verbatim.
        /// </summary>
        public void WriteScene(string outputNatronScenePath)
        {
            using (StreamReader inputNatronScene = new StreamReader(inputNatronScenePath))
            {
                string curLine;
                using (StreamWriter outputNatronScene = new StreamWriter(outputNatronScenePath))
                {
                    bool renderNodeFound = false;
                    while ((curLine = inputNatronScene.ReadLine()) != null)
                    {
                        if (!renderNodeFound && curLine.Contains("<Type>InputFile</Type>") && inputFramesPath != null)
                        {
                            outputNatronScene.WriteLine(curLine); 
                            ModifyFirstValueTag(inputNatronScene, outputNatronScene, inputFramesPath);
                        }
						else if(!renderNodeFound && curLine.Contains("<Name>lastFrame</Name>") && (framesCount!=-1))
						{
							outputNatronScene.WriteLine(curLine);
							ModifyFirstValueTag(inputNatronScene, outputNatronScene, (framesCount-1).ToString());
                        } else if (curLine.Contains("<Plugin_label>Write1</Plugin_label>") || curLine.Contains("<Plugin_label>Write2</Plugin_label>"))
                        { 
                            outputNatronScene.WriteLine(curLine);
                            // Once the Write node label is seen, the input-side rules stop
                            // matching and the output-side ones start.
                            renderNodeFound = true;
                        }
                        else if (renderNodeFound && curLine.Contains("<Type>OutputFile</Type>") && outputVideoPath != null)
                        {
                            outputNatronScene.WriteLine(curLine);
                            ModifyFirstValueTag(inputNatronScene, outputNatronScene, outputVideoPath);
                        } 
                        else if (renderNodeFound && curLine.Contains("<Name>fps</Name>") && fps!=-1)
                        {
                            outputNatronScene.WriteLine(curLine);
                            ModifyFirstValueTag(inputNatronScene, outputNatronScene, fps.ToString());
                        } 
                        else if (renderNodeFound && curLine.Contains("<Name>frameRange</Name>") && (framesCount!=-1))
                        {
                            outputNatronScene.WriteLine(curLine);
                            // frameRange holds two values, so two successive Value lines are
                            // rewritten: the start as 0 and the end as framesCount - 1.
                            ModifyFirstValueTag(inputNatronScene, outputNatronScene, "0");
                            ModifyFirstValueTag(inputNatronScene, outputNatronScene, (framesCount-1).ToString());
                        } 
                        else outputNatronScene.WriteLine(curLine);
                    }
                }
            }
        }
        /// <summary>
        /// Copies lines until the first one containing an opening Value tag, then replaces it while
        /// keeping the text before the first '&lt;' as indentation; any text after the closing tag
        /// on that line is dropped. Because it reads from the shared reader, the caller resumes
        /// after the replaced line. If no such line exists, the rest of the file is copied
        /// unchanged.
        /// </summary>
        private void ModifyFirstValueTag(StreamReader sr, StreamWriter sw, string newValue)
        {
            string curLine;
            while ((curLine = sr.ReadLine()) != null)
           {
                if (curLine.Contains("<Value>"))
                {
                    string leftPartOfTheLine = curLine.Substring(0, curLine.IndexOf('<'));
                    sw.WriteLine(leftPartOfTheLine + "<Value>" + newValue + "</Value>");
                    break;
                }
                else sw.WriteLine(curLine);
            }
        }
    }
}
