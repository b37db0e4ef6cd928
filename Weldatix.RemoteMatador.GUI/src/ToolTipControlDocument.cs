/*
 * Describes one tooltip's content as exactly one of four kinds. The constructor that is called
 * decides Type and which of the content, image, text-layout and size fields are filled.
 */
using System;
using System.Drawing;
using System.Text;

using Weldatix.RemoteMatador.GUI.Multilanguage;

namespace Weldatix.RemoteMatador.GUI
{
    public class ToolTipControlDocument
    {
        public enum ToolTipControlType { String, Image, HTML, TextToImage }
        ToolTipControlType type;
        public ToolTipControlType Type { get { return type; } }
        string content;
        public string Content { get { return content; } }
        Image image;
        public Image Image { get { return image; } }
        int w, h;
        public int Width { get { return w; } }
        public int Height { get { return h; } }

        TextToImage textToImage;
        public TextToImage TextToImage { get { return textToImage; } }

        public ToolTipControlDocument(TextToImage textToImage)
        {
            this.textToImage = textToImage;
            type = ToolTipControlType.TextToImage;
            // The size is copied once here, so Draw should already have been called on the layout;
            // later changes to its imageWidth or imageHeight are not seen.
            w = textToImage.imageWidth;
            h = textToImage.imageHeight;
        }

        /// <summary>
        /// Plain-string documents leave Width and Height at 0.
        /// </summary>
        public ToolTipControlDocument(string message, bool translate=true)
        {
            type = ToolTipControlType.String;
            if (translate)
                content = CultureManager.Main.GetString(message);
            else
                content = message;
        }

        public ToolTipControlDocument(string html, int w, int h)
        {
            type = ToolTipControlType.HTML;
            content = html;
            this.w = w;
            this.h = h;
        }

        public ToolTipControlDocument(Image image)
        {
            type = ToolTipControlType.Image;
            this.image = image;
            // Uses the image's own pixel size; the overload below takes an explicit display size
            // instead.
            w = image.Width;
            h = image.Height;
        }

        public ToolTipControlDocument(Image image, int w, int h)
        {
            type = ToolTipControlType.Image;
            this.image = image;
            this.w = w;
            this.h = h;
        }
    }
}
