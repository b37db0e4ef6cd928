/*
 * Lays out tooltip-style content top to bottom: single text lines, multi-column tables and scaled
 * images. A vertical cursor (currentY) and the widest drawn content (maxWidth) are tracked as
 * items are added. Drawing calls go to the deferred gfx object, while the private bitmap's
 * Graphics is used only to measure strings. Table rows are buffered by AddRow or AddParamValue and
 * are measured, drawn and cleared by EndTable. Draw then derives the final imageWidth and
 * imageHeight from the cursor and the widest content, so EndTable must run before Draw for a table
 * to count.
 */
using Weldatix.RemoteMatador.GUI.Multilanguage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Image = System.Drawing.Image;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    public class TextToImage
    {
        private Image _img;
        private Graphics _graphics;
        private int currentX = 0;
        public int currentY = 5;

        private List<string[]> rows;
        public UIGraphicsDeffered gfx = new UIGraphicsDeffered();

        private int maxWidth = 0;
        public int imageWidth, imageHeight;
        private int numberOfColumns = 0;
        private Font font;

        private int lineHeight = 15;
        public int LineHeight
        {
            get { return lineHeight; }
            set
            {
                lineHeight = value;
            }
        }

        private int margin = 5;
        public int Margin
        {
            get
            {
                return margin;
            }
            set
            {
                margin = value;
                // Moving the margin also restarts the vertical cursor at it, so any content
                // already laid out is drawn over.
                currentY = margin;
            }
        }

        private string guiConfigPrefix=null;
        public string GuiConfigPrefix
        {
            get
            {
                return guiConfigPrefix;
            }
            set
            {
                guiConfigPrefix = value;
            }
        }

        public TextToImage(int imageWidth, int imageHeight):this(imageWidth,imageHeight, FontManager.Singleton.DefaultFont)
        {
            // Runs after the chained constructor, so the cursor starts at the margin rather than
            // the field's initial 5.
            currentY = margin;
        }

        public TextToImage(int imageWidth, int imageHeight, Font standardFont)
        {
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            _img = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppArgb);
            _graphics = Graphics.FromImage(_img);
            _graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            font = standardFont;

            rows = new List<string[]>();
        }

        public void AddParamValue(string paramName, string paramValue, string indent="", string separator = ":", bool translate = true)
        {
            // With a prefix set, visibility is looked up under "Prefix.paramName.Visible" using
            // the untranslated name, and the row is skipped when that setting is false.
            if (guiConfigPrefix != null)
            {
                if (InterfaceCustomizer.InitGuiSettings)
                    InterfaceCustomizer.Singleton.AddEntry(GuiConfigPrefix + "." + paramName + ".Visible", true);
                if (!InterfaceCustomizer.Singleton.GetBool(GuiConfigPrefix + "." + paramName + ".Visible", true))
                    return;
            }
            if(translate)
                paramName = CultureManager.Main.GetString(paramName);

            string[] c = { paramName + separator, paramValue };
            // The indent goes before the translated name and the separator after it, all in the
            // first column, so "Speed" becomes "  Speed:" for indent "  ".
            AddRow(indent+paramName + separator, paramValue);
        }

        StringAlignment[] columnAligns = null;
        public void SetColumnsAlign(params StringAlignment[] columnAligns)
        {
            // Fixes the column count when no row has been buffered yet. The alignments persist
            // across tables because EndTable does not clear them.
            if (numberOfColumns == 0)
                numberOfColumns = columnAligns.Length;

            this.columnAligns = columnAligns;
        }

        public void AddRow(params string[] columns)
        {
            if (numberOfColumns == 0)
                numberOfColumns = columns.Length;
            else if (numberOfColumns != columns.Length)
                throw new Exception("Wrong nuber of columns. Suspected: " + numberOfColumns + " get: " + columns.Length);
            rows.Add(columns);
        }

        public SizeF StringSize(string str)
        {
            SizeF s = _graphics.MeasureString(str, font);
            return s;
        }

        public void GetColumnWidths(out int[] columnWidths, out int[] rowHeights)
        {
            // Needs at least one buffered row, because the column count is read from rows[0];
            // EndTable returns early on an empty table.
            columnWidths = new int[rows[0].Length];
            rowHeights = new int[rows.Count];

            for (int y = 0; y < rows.Count; y++)
            {
                // Each row is at least lineHeight tall, even when its text measures shorter.
                rowHeights[y] = lineHeight;
                for (int x = 0; x < rows[y].Length; x++)
                {
                    SizeF size = StringSize(rows[y][x]);
                    // Each column takes the widest measured cell, e.g. cells measuring 40 and 90
                    // px wide give the column 90.
                    columnWidths[x] = Math.Max(columnWidths[x], (int)size.Width);
                    rowHeights[y] = Math.Max(rowHeights[y], (int)size.Height);
                }
            }
        }

        public void EndTable()
        {
            if (rows.Count == 0)
                return;

            int[] columnWidths, rowHeights;
            GetColumnWidths(out columnWidths, out rowHeights);

            int sum = 0;
            foreach (int i in columnWidths)
                sum += i;

            if (sum > maxWidth)
                maxWidth = sum;

            for (int i = 0; i < rows.Count; i++)
            {
                string[] row = rows[i];
                // Every row restarts at the left margin and uses one StringFormat, whose alignment
                // is Near unless per-column alignments were set.
                currentX = margin;

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                for (int j = 0; j < row.Length; j++)
                {
                    if (columnAligns != null)
                        sf.Alignment = columnAligns[j];

                    // The cell rectangle is 2 px wider than its column so text measured at exactly
                    // that width is not clipped, but the cursor advances by the column width
                    // alone.
                    gfx.DrawString(row[j], font, Brushes.Black,
                        new RectangleF(currentX, currentY, columnWidths[j] + 2, rowHeights[i]), sf);
                    currentX += columnWidths[j];
                }
                currentY += rowHeights[i];
            }
            rows.Clear();
            // Resetting the count lets the next table have a different number of columns.
            numberOfColumns = 0;
        }

        private int CountLines(string str)
        {
            // "a\nb" gives 1 newline plus 1 for the unterminated last line, so 2; "a\n" gives 1.
            int count = str.Count(letter => letter == '\n');
            if (!str.EndsWith("\n"))
                count++;
            return count;
        }

        public void DrawText(string str, bool translate = true, bool autoAdaptiveY = false, string indent = "")
        {
            currentX = margin;

            if (translate)
                str = CultureManager.Main.GetString(str);
            gfx.DrawString(indent + str, font, Brushes.Black, currentX, currentY);

            // With autoAdaptiveY the cursor moves by the measured text height, so multi-line text
            // gets its full height; otherwise it moves by one lineHeight.
            if (autoAdaptiveY)
                currentY += (int)StringSize(indent + str).Height;
            else
                currentY += lineHeight;
            if (maxWidth < (int)StringSize(indent + str).Width)
                maxWidth = (int)StringSize(indent + str).Width;
        }

        public void DrawImage(Image img, int width, int height)
        {
            // While the cursor still equals 5, the image is placed at the very top instead.
            if (currentY == 5)
                currentY = 0;

            maxWidth = Math.Max(maxWidth, width);

            int w = width, h = height;
            int x = margin;
            int y = currentY;

            // The image keeps its aspect ratio inside the width×height box. For a 100×50 box, a
            // 400×100 image is wider (4 > 2), so h = 100·100/400 = 25. A 100×100 image is taller,
            // so w = 50 and it is centred with x += (100−50)/2 = 25.
            if ((float)img.Width / (float)img.Height > (float)width / (float)height)
            {
                h = (int)(width * ((float)img.Height / (float)img.Width));
            }
            else
            {
                w = (int)(height * ((float)img.Width / (float)img.Height));
                x += (width - w) / 2;
            }

            gfx.DrawImage(img, x, y, w, h);
            currentY += h + 5;
        }

        public TextToImage Draw(bool resize=true)
        {
            if(resize)
            {
                // For margin 5, maxWidth 200 and currentY 120, this yields a 210×125 image; with
                // resize false the constructor sizes are kept.
                imageWidth = maxWidth + 2 * margin;
                imageHeight = currentY + margin;
            }
            return this;
        }

    }
}
