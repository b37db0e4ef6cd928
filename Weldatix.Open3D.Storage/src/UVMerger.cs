/*
 * Packs a list of texture images into one or more atlas images and rewrites mesh UVs to point into
 * them. Merge loads each image's size, sorts the distinct heights tallest first, places tiles row
 * by row into atlases within the width and height limits, and saves each atlas as a JPEG.
 * UpdateGeometry uses the tile positions and atlas sizes that Merge stored, so it must be called
 * afterwards on the same instance; it regroups the input layers into one output layer per atlas.
 */
namespace Weldatix.Open3D.Storage
{
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System;
    using System.Linq;
    using System.Drawing;
    using log4net;

    /// <summary>
    /// One source image: its pixel size, its top-left corner in its atlas, and the atlas that holds
    /// it (-1 until OrderTiles places it).
    /// </summary>
    public class TileData
    {
        public string FilePath { get; set; }
        public Size Size { get; set; }
        public Point Start { get; set; }
        public Rectangle Rectangle { get => new Rectangle(Start, Size); }
        public int OutputTxtIdx { get; set; } = -1;

        public TileData(string filePath)
        {
            this.FilePath = filePath;
        }

        public override string ToString()
        {
            return FilePath + " " + Start.ToString() + " " + OutputTxtIdx.ToString();
        }
    }

    public class OutTxtData
    {
        public string FilePath { get; set; }
        /// <summary>
        /// A public field rather than a property, so OrderTiles can set Size.Width and Size.Height
        /// on the list element in place; with a property, the returned struct copy could not be
        /// assigned to.
        /// </summary>
        public Size Size = new Size(0, 0);
    }

    public class UVMerger
    {
        string outputDir;
        string outputFilePrefix;
        ILog log = LogManager.GetLogger("UVMerger");
        List<TileData> tileList;
        List<int> tileHeights;
        Size tileSize;
        /// <summary>
        /// Pixel limits per atlas; Merge rounds them down to a multiple of the tallest tile height,
        /// and the rounded values stay on the instance.
        /// </summary>
        long maxOutputTxtWidth = 8000;
        long maxOutputTxtHeight = 8000;
        
        long totalTxtSize;

        List<OutTxtData> outputTxtList;

        
        public UVMerger(string outputDir, string outputFilePrefix)
        {
            this.outputDir = outputDir;
            this.outputFilePrefix = outputFilePrefix;
        }

        public void Merge(List<string> filePaths)
        {
            this.tileList = new List<TileData>();
            foreach (string filePath in filePaths)
            {
                tileList.Add(new TileData(filePath));
            }

            LoadTileSizes();
            GetTileHeights();
            // Example: a tallest tile of 3000 gives 8000 / 3000 * 3000 = 6000 with integer
            // division. An empty filePaths list leaves tileHeights empty, so this indexing throws.
            maxOutputTxtWidth = (maxOutputTxtWidth / tileHeights[0] * tileHeights[0]);
            maxOutputTxtHeight = (maxOutputTxtHeight / tileHeights[0] * tileHeights[0]);
            OrderTiles();
            WriteImages();
        }

        void LoadTileSizes()
        {
            long size = 0;
            foreach (TileData tileData in tileList)
            {
                using (Image img = Image.FromFile(tileData.FilePath))
                {
                    tileData.Size = img.Size;
                    size += (img.Size.Width * img.Size.Height);
                }
            }
        }

        void GetTileHeights()
        {
            tileHeights = new List<int>();
            foreach (TileData tileData in tileList)
            {
                // Keeps distinct heights only; sorting them descending means each row starts with
                // its tallest tile.
                if (!tileHeights.Contains(tileData.Size.Height))
                    tileHeights.Add(tileData.Size.Height);
            }

            tileHeights.Sort((a, b) => b.CompareTo(a));
        }

        /// <summary>
        /// Shelf packing: tiles are visited by height group, tallest first, and laid out left to
        /// right. A tile that would pass the width limit starts a new row below the current one,
        /// and that row's height is the height of its first tile. A new row that would pass the
        /// height limit starts a new atlas at the top. Example with a 6000 width limit and
        /// 3000-wide tiles: x = 0, then 3000, then the third tile wraps to a new row.
        /// </summary>
        void OrderTiles()
        {
            outputTxtList = new List<OutTxtData>();
            int outTxtIdx = 0;
            int currentX = 0;
            int currentY = 0;
            int currentMaxY = 0;

            // Atlas 0 is created before any tile is placed, so the list always has at least one
            // entry.
            outputTxtList.Add(new OutTxtData());
            foreach (int h in tileHeights)
            {
                foreach (TileData tileData in tileList)
                {
                    if (tileData.Size.Height != h)
                        continue;

                    if(currentX + tileData.Size.Width > maxOutputTxtWidth)
                    {
                        currentY += currentMaxY;
                        currentX = 0;
                    }

                    if(currentX == 0)
                    {
                        if(currentY + tileData.Size.Height > maxOutputTxtHeight)
                        {
                            currentY = 0;
                            outTxtIdx++;
                            outputTxtList.Add(new OutTxtData());
                        }
                        currentMaxY = tileData.Size.Height;
                    }

                    tileData.Start = new Point(currentX, currentY);
                    tileData.OutputTxtIdx = outTxtIdx;

                    currentX += tileData.Size.Width;

                    // The atlas size grows to the furthest right and bottom edges placed in it.
                    if (outputTxtList[outTxtIdx].Size.Width < currentX)
                        outputTxtList[outTxtIdx].Size.Width = currentX;
                    if (outputTxtList[outTxtIdx].Size.Height < currentY + tileData.Size.Height)
                        outputTxtList[outTxtIdx].Size.Height = currentY + tileData.Size.Height;


                }
            }
        }

        void WriteImages()
        {
            for (int outTxtIdx = 0; outTxtIdx < outputTxtList.Count; outTxtIdx++)
            {
                Console.WriteLine("######" + outTxtIdx.ToString());
                // The canvas is sized exactly to the extents OrderTiles recorded for this atlas.
                Bitmap outputImage = new Bitmap(outputTxtList[outTxtIdx].Size.Width, outputTxtList[outTxtIdx].Size.Height, PixelFormat.Format32bppPArgb);

                using (Graphics outputGraphics = Graphics.FromImage(outputImage))
                {
                    foreach (TileData tileData in tileList)
                    {
                        if (tileData.OutputTxtIdx != outTxtIdx)
                            continue;

                        Console.WriteLine(tileData.FilePath + " " + tileData.Start.ToString());
                        Image imgToH = Image.FromFile(tileData.FilePath);
                        // The destination rectangle is the tile's own size at its packed position.
                        outputGraphics.DrawImage(imgToH, tileData.Rectangle);

                        imgToH.Dispose();
                    }

                }

                // Each file is named <prefix>_<atlas index>.jpg in outputDir.
                outputImage.Save(Path.Combine(outputDir, outputFilePrefix + "_" + outTxtIdx.ToString() + ".jpg"), ImageFormat.Jpeg);
                outputImage.Dispose();
                Console.WriteLine("##############################################");
            }
        }

        /// <summary>
        /// Builds one output layer per atlas, naming both the layer and its material
        /// Terrain_&lt;index&gt;. It then remaps each input layer's UVs into its tile's area of the
        /// atlas and adds the layer to that atlas's output layer. An input layer is logged and left
        /// out if its material has no texture entry or its texture path does not exactly equal a
        /// path given to Merge.
        /// </summary>
        public List<ObjectLayer> UpdateGeometry(List<ObjectLayer> layers, Dictionary<string, string> materialToTextureMap)
        {
            List<ObjectLayer> layersOut = new List<ObjectLayer>();
            for (int i = 0; i < outputTxtList.Count; i++)
            {
                ObjectLayer newLayer = new ObjectLayer();
                newLayer.Material = new MaterialStorage();
                newLayer.Name = newLayer.Material.Name = "Terrain_" + i.ToString();
                layersOut.Add(newLayer);
            }

            foreach (ObjectLayer layer in layers)
            {
                if (!materialToTextureMap.ContainsKey(layer.Material.Name))
                {
                    log.Error("Material: " + layer.Material.Name + " not found");
                    continue;
                }

                string textPath = materialToTextureMap[layer.Material.Name];
                TileData tileData = tileList.FirstOrDefault(x => x.FilePath == textPath);
                if(tileData == null)
                {
                    log.Error("Tile: " + textPath + " not found");
                    continue;
                }

                OutTxtData outTxtData = outputTxtList[tileData.OutputTxtIdx];
                // Tile offset and size as fractions of the atlas. Example: a 3000x3000 tile at
                // (3000,0) in a 6000x3000 atlas gives offset (0.5,0) and size (0.5,1).
                float idxOffsetNormaliedX = (float)tileData.Start.X / outTxtData.Size.Width;
                float idxOffsetNormaliedY = (float)tileData.Start.Y / outTxtData.Size.Height;


                float sizeNormalizedX = (float)tileData.Size.Width / outTxtData.Size.Width;
                float sizeNormalizedY = (float)tileData.Size.Height / outTxtData.Size.Height;

                // Edits layer.textures in place as interleaved u,v pairs; continuing the example,
                // u = 0.4 becomes 0.5 + 0.5 * 0.4 = 0.7.
                for (int texturesIdx = 0; texturesIdx < layer.NumTextures; texturesIdx++)
                {
                    layer.textures[texturesIdx * 2] = idxOffsetNormaliedX + (float)Math.Abs(sizeNormalizedX * layer.textures[texturesIdx * 2]);

                    // A negative v is shifted by 1 before scaling, so -0.25 is treated as 0.75.
                    if (layer.textures[texturesIdx * 2 + 1] < 0)
                        layer.textures[texturesIdx * 2 + 1] = idxOffsetNormaliedY + sizeNormalizedY * (1 + layer.textures[texturesIdx * 2 + 1]);
                    else
                        layer.textures[texturesIdx * 2 + 1] = idxOffsetNormaliedY + sizeNormalizedY * (layer.textures[texturesIdx * 2 + 1]);
                }

                ObjectLayer newLayer = layersOut[tileData.OutputTxtIdx];
                // The first layer for an atlas hands over its arrays by reference, and later
                // layers are merged into it.
                if (newLayer.vertices == null)
                {
                    newLayer.vertices = layer.vertices;
                    newLayer.faces = layer.faces;
                    newLayer.textures = layer.textures;
                }
                else
                {
                    newLayer.Merge(layer);
                }
            }

            return layersOut;
        }
    }
}
