/*
 * Reads a Wavefront OBJ stream into ObjectLayer arrays in four passes over the same seekable
 * stream, rewinding before each one. IsMicrostationFile decides whether face runs are written
 * twice. GetItemsCount counts v, vt and vn lines to size flat float arrays. A scan pass fills
 * those arrays and counts object and group names. A face pass then routes each face line to an
 * ObjReaderEntry chosen by a layer key (group or material name), and each entry is built and
 * coloured from a 13-colour palette. A progress form is shown at the start, and its Abort sets a
 * flag that each pass polls on every line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Weldatix.Open3D.MathLib;
using log4net;

namespace Weldatix.Open3D.Storage.Wavefront
{
	public class ObjReader : ObjectReader
	{
		#region Variables
		
		/// <summary>
		/// Prefixes are matched with StartsWith, and the trailing space keeps "v " from also
		/// matching "vt " and "vn " lines.
		/// </summary>
		private const String VERTICES			= "v ";
		private const String TEXTURES			= "vt ";
		private const String NORMALS			= "vn ";
		private const String FACES				= "f ";
		private const String FACES_O			= "fo ";
		private const String MATERIAL			= "usemtl ";
		private const String OBJECT_NAME		= "o ";
		private const String OBJECT_GROUP		= "g ";

		/// <summary>
		/// Layers are coloured by index % 13, so the 14th layer (index 13) takes the first grey
		/// again.
		/// </summary>
		private static RGBColor[] colorList = new RGBColor[] {
			new RGBColor(0.5f, 0.5f, 0.5f),
			new RGBColor(0.5f, 0.0f, 0.0f),
			new RGBColor(0.0f, 0.0f, 0.5f),
			new RGBColor(0.0f, 0.5f, 0.0f),
			new RGBColor(0.5f, 0.5f, 0.0f),
			new RGBColor(0.0f, 0.5f, 0.5f),
			new RGBColor(0.5f, 0.0f, 0.5f),
			new RGBColor(1.0f, 0.0f, 0.0f),
			new RGBColor(0.0f, 1.0f, 0.0f),
			new RGBColor(0.0f, 0.0f, 1.0f),
			new RGBColor(1.0f, 1.0f, 0.0f),
			new RGBColor(0.0f, 1.0f, 1.0f),
			new RGBColor(1.0f, 0.0f, 1.0f)
			};

		#endregion

		#region Properties

		/// <summary>
		/// When true, the 300-name limit in LoadLayers is ignored and group names keep keying
		/// layers.
		/// </summary>
		private bool forceObjectMode;
		/// <summary>
		/// Handed to every ObjReaderEntry the reader creates.
		/// </summary>
		public bool InvertAxes
		{
			get { return invertAxes; }
			set { invertAxes = value; }
		}
		private bool invertAxes;

		public bool ForceObjectMode
		{
			get { return forceObjectMode; }
			set { forceObjectMode = value; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override ObjectFormat[] InputFormats
		{
			get { return new ObjectFormat[] { new ObjectFormat("Wavefront .obj (ASCII)", ".obj") }; }
		}

		public override LoadOptionsAssemblyMode DefaultAssemblyMode
		{
			get { return LoadOptionsAssemblyMode.Layers_Pure; }
		}

		#endregion

		public ObjReader()
		{
        }

        /// <summary>
        /// Trims the string and drops the empty tokens that repeated separators produce, e.g. "v  1
        /// 2" gives ["v","1","2"]. The first loop counts the non-empty tokens so the result array
        /// can be allocated at its exact size before the second loop copies them.
        /// </summary>
        public static String[] Split(String str, char ch)
        {
            String trimmedStr = str.Trim();
            String[] temp = trimmedStr.Split(ch);
            int count = 0;
            foreach (string s in temp)
            {
                if (s.Length > 0)
                    count++;
            }
            String[] ret = new String[count];
            count = 0;
            foreach (string s in temp)
                if (s.Length > 0)
                    ret[count++] = s;
            return ret;
        }

		private ObjReaderEntry GetLayer(String mat, String layerName)
		{
            return null;
		}
		

		/// <summary>
		/// Only sets the flag. Each pass checks it at the top of its loop and returns an empty
		/// array.
		/// </summary>
		private void formProgress_Abort(object sender, System.EventArgs e)
		{
			this.abort = true;
		}
		protected override ObjectLayer[] LoadLayers(System.IO.Stream _reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode encoding, bool stopOnError)
		{
            ShowProgressForm(new EventHandler(formProgress_Abort));
			//**	Read file content			**
			#region Read file content

			string line;
			StreamReader reader = null;

			// UTF8 uses the StreamReader default. Other modes are mapped to a .NET encoding name
			// by StorageManager.
			if (encoding == TextDecodingMode.UTF8)
     			reader = new System.IO.StreamReader(_reader);
			else
			{
			    reader = new System.IO.StreamReader(_reader, Encoding.GetEncoding(StorageManager.GetDotNetDecodingModeName(encoding)));
			}
			
			string currentMaterial = "";
			ObjReaderEntry currentLayer = null;
			string currentMaterialName = "Default";
			string currentLayerName = "Layer";
			string currentGroupName = "";

			Hashtable layers = new Hashtable();

			// This pass reads to the end of the file or to the export comment, so the stream is
			// rewound below before counting.
			bool isMicrostationFile = IsMicrostationFile(reader);
	        LogManager.GetLogger("ObjReader").Debug("isMicrostationFile = " + isMicrostationFile);
			int lineNum = 1;

			int v_allCount = 0;
			int t_allCount = 0;
			int n_allCount = 0;
			// Stays -1 until the first "vt " line sets it. With no vt lines, t_allCount is 0, so
			// the texture array gets 0 * -1 = 0 elements.
			int txtPerVertex = -1;

			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			lineNum = 1;
			// Sizes the flat arrays, e.g. 100 "v " lines give 300 vertex floats.
			GetItemsCount(reader, isMicrostationFile, ref v_allCount, ref t_allCount, ref n_allCount, ref txtPerVertex);

			int lineTotal;
			float[] all_vertices = new float[v_allCount * 3];
			float[] all_textures = new float[t_allCount * txtPerVertex];
			float[] all_normals = new float[n_allCount * 3];

			//**	Nazwy faset wraz z ich materiałami		**
			Dictionary<String, String> facetList = new Dictionary<String, String>();			// facetName --> materialName

			//**	Scanning Layers			**
			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			lineNum = 1;
		
			// From here the counters are write positions into the flat arrays, not line counts.
			n_allCount = 0;
			t_allCount = 0;
			v_allCount = 0;

			if (formProgress != null) 
			{
				formProgress.SetProgessTitle("Import progress:");
				formProgress.SetMessage("Scanning file...");
			}

			try
			{
                // These hold the SkipDuplicatedEntry state between lines. Each pass starts from
                // false so every pass skips the same lines.
                bool antyDup1 = false, antyDup2 = false;

				line = reader.ReadLine();
				while (line != null)
				{
					if (abort)
                        return new ObjectLayer[] {};

					//** Obsługa kontynuacji linii "\"
					while (line.TrimEnd(null).EndsWith("\\"))
					{
						line = line.TrimEnd(null).Substring(0, line.TrimEnd(null).Length - 1) + " " + reader.ReadLine();
						lineNum++;
					}

                    if (isMicrostationFile == true &&
                        SkipDuplicatedEntry(line, ref antyDup1, ref antyDup2) == true)
                    {
                        // duplicated !!!
                        line = reader.ReadLine();
                        continue;
                    }
					
					// Only split[1] to split[3] are read, so extra components are ignored. A line
					// with fewer than three values throws, and the error is wrapped below with its
					// line number.
					if (line.StartsWith(VERTICES))
					{
						String[] split = Split(line, ' ');
						
						float f;
						int count =	0;
						for (int i = 1; i < 4; i++)
						{
							f = float.Parse(split[i], en_cultureInfo);
							
							// Rejects NaN or infinite coordinates, e.g. a literal "NaN" token, and
							// names the vertex and line in the message.
							if ( float.IsNaN(f) || float.IsInfinity(f) )
								throw new System.Exception("Vertex coordinates are not a number! Vertex nr: " + v_allCount + "; line number: " + lineNum);
								
							all_vertices[v_allCount] = f; v_allCount++;
							count++;
						}
					}
					else if (line.StartsWith(TEXTURES))
					{
						String[] split = Split(line, ' ');
						// Stores every value after "vt". The stride taken from the first vt line
						// assumes every vt line has the same number of values.
						for (int i = 1; i < split.Length; i++)
						{
                            float f = float.Parse(split[i], ObjectReader.en_cultureInfo);
							all_textures[t_allCount] = f;
							t_allCount++;
						}
					}
					else if (line.StartsWith(NORMALS))
					{
						String[] split = Split(line, ' ');

                        // If "NAN" appears anywhere in the line, the normal becomes 1 followed by
                        // zeros, one per remaining token, e.g. "vn NAN NAN NAN" gives (1,0,0).
                        // This keeps the array positions aligned.
                        bool isNormalNaN = line.Contains("NAN");

                        if (isNormalNaN == true)
                        {
                            all_normals[n_allCount] = 1.0f;
                            n_allCount++;
                            for (int i = 2; i < split.Length; i++)
                            {
                                all_normals[n_allCount] = 0.0f;
                                n_allCount++;
                            }

		                    LogManager.GetLogger("ObjReader").Warn("Normal vector contains NAN in line: " + lineNum);
                        }
                        else
                        {
                            for (int i = 1; i < split.Length; i++)
						    {
						        float f = float.Parse(split[i], ObjectReader.en_cultureInfo);
						        all_normals[n_allCount] = f;
						        n_allCount++;
						    }
                        }
					}
					else if (line.StartsWith(MATERIAL))
					{
						String[] split = Split(line, ' ');
						// A usemtl line with no name gets "NO_MATERIAL". The material is then
						// recorded against the current group and object names.
						if ( split.Length < 2 ) currentMaterialName = "NO_MATERIAL";
						else currentMaterialName = split[1];                            

                        if (currentGroupName != "")
                        {
							facetList[currentGroupName] = currentMaterialName;

                        }
                        if (currentLayerName != "")
                        {
							facetList[currentLayerName] = currentMaterialName;
                        }
					}
					else if (line.StartsWith(OBJECT_NAME))
					{
						String[] split = Split(line, ' ');
						if (reader.CurrentEncoding != Encoding.UTF8)
						    currentLayerName = Encoding.UTF8.GetString(Encoding.Convert(reader.CurrentEncoding, Encoding.UTF8, reader.CurrentEncoding.GetBytes(split[1])));
						else
						    currentLayerName = split[1];

                        // The dictionary gains one key per distinct object or group name. Its
                        // Count is what the face pass compares with 300.
                        if (facetList.ContainsKey(currentLayerName) == false)
    						facetList.Add(currentLayerName, "");

                        if (formProgress != null)
                            formProgress.SetMessage("Scanning file:\n Object: " + currentLayerName);
					}
					else if (line.StartsWith(OBJECT_GROUP))
					{
						String[] split = Split(line, ' ');
						// Normally only "g name" with exactly one name is accepted. In
						// duplicated-run files the last token is taken, e.g. "g a b c" gives "c".
						if ( split.Length == 2 || isMicrostationFile)
						{
                            String tmp;

						    if (isMicrostationFile)
						        tmp = split[split.Length-1];
						    else
						        tmp = split[1];

						    if (reader.CurrentEncoding != Encoding.UTF8)
						        currentGroupName = Encoding.UTF8.GetString(Encoding.Convert(reader.CurrentEncoding, Encoding.UTF8, reader.CurrentEncoding.GetBytes(tmp)));
						    else
						        currentGroupName = tmp;

    						if (facetList.ContainsKey(currentGroupName) == false)
    							facetList.Add(currentGroupName, "");

                            if (formProgress != null)
                                formProgress.SetMessage("Scanning file:\n Group: " + currentGroupName);
						}
					}
							
					line = reader.ReadLine();
					lineNum++;
				}
				// lineTotal is at least 1 because lineNum starts at 1, so the progress division
				// below never divides by zero.
				lineTotal = lineNum;
			}
			catch (System.Exception exc)
			{
				// Keeps the original exception as the inner exception and adds the line number.
				throw new System.Exception("Error reading obj file line number: " + lineNum + " " + exc.Message, exc);
			}
           

			//**	Tworzenie layerów z poszczególnych facetów		**
			n_allCount = 0;
			t_allCount = 0; 
			v_allCount = 0;

			bool isOnlyNormalLayers = false;
			ArrayList cleanLayers = new ArrayList();

			bool forceOverwriteLayer = false;
            // With more than 300 names, layers are keyed by material alone, e.g. 500 groups using
            // 4 materials give 4 layers.
            if (facetList.Count > 300 && forceObjectMode == false)
				forceOverwriteLayer = true;

			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			lineNum = 1;
			
			int progressVal = 0;
			try
			{
                bool antyDup1 = false, antyDup2 = false;

				line = reader.ReadLine();
				while (line != null)
				{
					if (abort)
						return new ObjectLayer[] {};
					
                    if (isMicrostationFile == true &&
                        SkipDuplicatedEntry(line, ref antyDup1, ref antyDup2) == true)
                    {
                        // duplicated !!!
                        line = reader.ReadLine();
                        continue;
                    }

					// Running counts of v, vt and vn lines seen so far. They are passed to Add
					// with each face line.
					if (line.StartsWith(VERTICES))
						v_allCount++;
					else if (line.StartsWith(TEXTURES))
						t_allCount++;
					else if (line.StartsWith(NORMALS))
						n_allCount++;

					if (line.StartsWith(FACES))
					{
						//** Obsługa kontynuacji linii "\"
						while (line.TrimEnd(null).EndsWith("\\"))
						{
							line = line.TrimEnd(null).Substring(0, line.TrimEnd(null).Length - 1) + " " + reader.ReadLine();
						}

						ObjReaderEntry currentEntry = null;

						// The key is the material name, or the current group name when one is set
						// and the name limit was not exceeded.
						string layerKey = currentMaterialName;
						if (!forceOverwriteLayer && currentGroupName != "")
							layerKey = currentGroupName;

						if (isOnlyNormalLayers == false)
						{
							// currentMaterial holds the previous face's key, so consecutive faces
							// with the same key reuse the current entry without a hashtable
							// lookup.
							if (currentMaterial == layerKey)
							{
								//** Jeśli używany materiał jest ten sam co dotychczas - wykorzystaj dotychczasowy
								currentEntry = currentLayer;
							}
							else
							{
							    // A new entry shares the complete flat arrays. Its material name
							    // is fixed at creation, so a later usemtl inside the same group
							    // does not rename it.
							    currentEntry = (ObjReaderEntry)layers[layerKey];
							    if (currentEntry == null)
							    {
							        //** Jeśli pozycja w HashTable nie istnieje - stwórz nową
							        currentEntry = new ObjReaderEntry(all_vertices, all_normals, all_textures, txtPerVertex, invertAxes);
							        currentEntry.layer.Name = layerKey;
							        currentEntry.layer.Material.Name = currentMaterialName;
							        layers[layerKey] = currentEntry;
							    }
							}
						}
						else
						{
							if (currentMaterial == layerKey)
							{
								//** Jeśli używany materiał jest ten sam co dotychczas - wykorzystaj dotychczasowy
								currentEntry = currentLayer;
							}
							else
							{
								//** Jeśli można było sklasyfikować pozostałe warstwy do layerów, należy zakończyć pracę
								// dotychczasowego i wykonać "Build", następnie zacząć nowy
								if (currentLayer != null)
								{
									currentLayer.Build();
                                    ObjectLayer currentLayerTmp = currentLayer.layer;

                                    currentLayerTmp.Material.AmbientColor = currentLayerTmp.Material.DiffuseColor = colorList[cleanLayers.Count % 13];
                                    currentLayerTmp.BuildBound();
									cleanLayers.Add(currentLayerTmp);
									currentLayer.layer = null;
									currentLayer = null;
								}

								currentEntry = new ObjReaderEntry(all_vertices, all_normals, all_textures, txtPerVertex, invertAxes);
								currentEntry.layer.Name = layerKey;
								currentEntry.layer.Material.Name = currentMaterialName;
							}
						}

						// Remembers this face's key and entry for the shortcut on the next face
						// line.
						currentMaterial = layerKey;
						currentLayer = currentEntry;

						currentEntry.Add(line, v_allCount, n_allCount, t_allCount);
					}
					else if (line.StartsWith(MATERIAL))
					{
						//**	Ukryty materiał		**
						String[] split = Split(line, ' ');
						// In this pass usemtl only changes the material used for new layer keys.
						if ( split.Length < 2 ) currentMaterialName = "NO_MATERIAL";
						else currentMaterialName = split[1];

					}
					else if (line.StartsWith(OBJECT_NAME))
					{
						//** Aktywny materiał (nie curruntMaterial ...)	**
						//** Nazwa layeru				   				**
						String[] split = Split(line, ' ');
						if (reader.CurrentEncoding != Encoding.UTF8)
						    currentLayerName = Encoding.UTF8.GetString(Encoding.Convert(reader.CurrentEncoding, Encoding.UTF8, reader.CurrentEncoding.GetBytes(split[1])));
						else
						    currentLayerName = split[1];
					}
					else if (line.StartsWith(OBJECT_GROUP))
					{
						//** Aktywny materiał (nie curruntMaterial ...)	**
						//** Nazwa layeru				   				**
						String[] split = Split(line, ' ');
						// A "g" line with exactly one name also replaces currentMaterialName with
						// the group name until the next usemtl.
						if (split.Length == 2)
							currentMaterialName = split[1];
						if ( split.Length == 2 || isMicrostationFile)
						{
                            String tmp;

						    if (isMicrostationFile)
						        tmp = split[split.Length-1];
						    else
						        tmp = split[1];

						    if (reader.CurrentEncoding != Encoding.UTF8)
						        currentGroupName = Encoding.UTF8.GetString(Encoding.Convert(reader.CurrentEncoding, Encoding.UTF8, reader.CurrentEncoding.GetBytes(tmp)));
						    else
						        currentGroupName = tmp;
						}
					}

					line = reader.ReadLine();
					lineNum++;

					if (formProgress != null && lineNum * 100/ lineTotal != progressVal) 
					{
						progressVal = lineNum * 100/ lineTotal;
						formProgress.SetProgress(progressVal);
					}
				}

			}
			catch (System.Exception exc)
			{
				// Closes the form before rethrowing. The new message carries the full exception
				// text but no inner exception.
				CloseProgressForm();
				throw new System.Exception("Error reading obj file line number: " + lineNum + " " + exc.ToString());
			}
			#endregion

			//**	Zakończ prace i zwróć layery (buduj boundingi			**
			if (!isOnlyNormalLayers)
			{
				ObjectLayer[] lays = new ObjectLayer[layers.Values.Count];
				int ii=0;
			    	// Each entry is built, coloured by its position in Hashtable enumeration
			    	// order, and given its bounds.
			    	foreach (ObjReaderEntry entr in layers.Values)
				{
					entr.Build();
					lays[ii] = entr.layer;
                    lays[ii].Material.AmbientColor = lays[ii].Material.DiffuseColor = colorList[ii % 13];
					lays[ii].BuildBound();
					ii++;
				}
			
				CloseProgressForm();
				return lays;
			}
			else
			{
				CloseProgressForm();
				return (ObjectLayer[])cleanLayers.ToArray(typeof(ObjectLayer));
			}
		}

        /// <summary>
        /// First face run: the first "f" sets firstFacesGroup and its lines are kept. Then a
        /// non-face line sets secondFacesGroup and is kept. Each later f or vn line returns true
        /// (skipped), toggling firstFacesGroup back to false. The next non-face line finds first
        /// false and second true, resets both, and is kept. Example: f, f, g x, f, f, g y keeps the
        /// first two faces, drops the next two, and "g y" starts over.
        /// </summary>
        private static bool SkipDuplicatedEntry(String line, ref bool firstFacesGroup, ref bool secondFacesGroup)
        {
            if ((line.StartsWith(FACES) || line.StartsWith(NORMALS)))
            {
                if ((firstFacesGroup == false) && (line.StartsWith(FACES)))
                    firstFacesGroup = true;

                if (firstFacesGroup == true)
                {
                    if ((secondFacesGroup == true) && (line.StartsWith(FACES)))
                        firstFacesGroup = false;
                }

                if (secondFacesGroup == true)
                    return true;
            }
            else if (firstFacesGroup == false && (secondFacesGroup != false))
            {
                firstFacesGroup = secondFacesGroup = false;
            }
            else if (firstFacesGroup == true)
                secondFacesGroup = true;

            return false;
        }

        /// <summary>
        /// Applies the same skip rule as the scan pass, so the counts match the values that pass
        /// writes into the arrays.
        /// </summary>
        private void GetItemsCount(System.IO.StreamReader reader, bool isMirostaionFile, ref int numVertices, ref int numTextures, ref int numNormals, ref int numTxtPerVertex)
        {
            String line;

            bool antyDup1 = false, antyDup2 = false;
            line = reader.ReadLine();
            while (line != null)
            {
                if (isMirostaionFile == true &&
                    SkipDuplicatedEntry(line, ref antyDup1, ref antyDup2) == true)
                {
                    // duplicated !!!
                    line = reader.ReadLine();
                    continue;
                }

                if (line.StartsWith(VERTICES))
                    numVertices++;
                else if (line.StartsWith(TEXTURES))
                {
                    if (numTxtPerVertex == -1)
                    {
                        String[] split2 = Split(line, ' ');
                        // Stride is the number of values after "vt" on the first vt line, e.g. "vt
                        // 0.5 0.25" gives 2.
                        numTxtPerVertex = split2.Length - 1;
                    }
                    numTextures++;
                }
                else if (line.StartsWith(NORMALS))
                    numNormals++;

                line = reader.ReadLine();
            }
        }

        /// <summary>
        /// ret starts true. It turns false only at the export comment tested below, or when two
        /// consecutive face runs differ in length (12 faces then 10), the pair at the end of the
        /// file included. A file with no faces or a single run also gives true.
        /// </summary>
        private bool IsMicrostationFile(StreamReader reader)
        {
            bool ret = true;
            bool skipDuplicated = false;
            int faceCount_1 = 0, faceCount_2 = 0;

            String line;
            line = reader.ReadLine();
            while (line != null)
            {
                if (line.Length == 0)
                {
                    // pusta linia
                }
                else if (line.StartsWith("#"))
                {
                    // komenatrz
                    if (line.Contains("Exported from SketchUp"))
                    {
                        // Sketchup exported ugly nested groups !
                        ret = false;
                        break;
                    }
                }
                else if (line.StartsWith(FACES))
                {
                    // Faces before the first non-face line go into the first count. After it, they
                    // go into the second.
                    if (skipDuplicated == false)
                        faceCount_1++;
                    else
                        faceCount_2++;
                }
                else
                {
                    // groups / normals
                    if (skipDuplicated == true)
                    {
                        // Once both runs have faces, the next non-face line compares them and
                        // starts a new pair.
                        if ((faceCount_1 > 0) && (faceCount_2 > 0))
                        {
                            if (faceCount_1 != faceCount_2)
                            {
                                // faces count is incosistent between export runs ...
                                ret = false;
                            }


                            faceCount_1 = faceCount_2 = 0;
                            skipDuplicated = false;
                        }
                    }
                    else
                    {
                        // A non-face line after the first run starts counting the second run.
                        if (faceCount_1 > 0) // ok
                            skipDuplicated = true;
                    }
                }

                line = reader.ReadLine();
            }

            // the pair still pending at the end of the file
            if (skipDuplicated == true && faceCount_2 > 0 && faceCount_1 != faceCount_2)
                ret = false;

            return ret;
        }
	}
}
