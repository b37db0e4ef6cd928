/*
 * Paints one cell of a list row: background fills for the normal, selected and hovered states go
 * down first, then a check image, the row image and the cell image from left to right, and last
 * the cell text and an optional bottom rule. A running x position carries each drawn element's
 * width to the next one, so each element starts where the one before it ends. The two check images
 * are fetched once in the constructor and reused on every call.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    public class DefaultItemDraw
    {
        private ListView listControl;
        
        private Image checkOn = null;
        private Image checkOff = null;


        public DefaultItemDraw(ListView listControl)
        {
            this.listControl = listControl;
            checkOn = ImageManager.Singleton.Get("active");
            checkOff = ImageManager.Singleton.Get("inactive");
        }

        /// <summary>
        /// subIdx picks the sub item whose image and text are drawn. A startXOffset of -1 makes the
        /// text follow the images directly. Any other value is a minimum text offset from the
        /// cell's left edge, and it also turns on the left margin and the row image.
        /// </summary>
        public void ItemDrawHandler(Column col, ListViewItem item, int subIdx, UIGraphics gfx, Rectangle bound, Font font, int startXOffset)
        {
            int columnFootprint = 0;

            // BackGround
            if (listControl.bgColor.Color.A > 0)
                gfx.FillRectangle(listControl.bgColor, bound);

            // BackGround (selected)
            if (item.Selected && listControl.Selectable)
            {
                gfx.FillRectangle(listControl.bgColor_sel, bound);
            }

            // Back Ground (over selected)
            if (item.OverSelected)
                gfx.FillRectangle(listControl.bgColor_o, bound);

            // Example: bound.Left 10, LeftMargin 5 and startXOffset 0 give 15; with startXOffset
            // -1 the margin is skipped and the value stays 10.
            int startXOffsetAbs = startXOffset == -1 ? bound.Left : bound.Left + listControl.LeftMargin;

            // Check box
            if (listControl.CheckBoxes)
            {
                // The check image is drawn only in the first sub item, but its space is reserved
                // in every sub item while check boxes are on.
                if (subIdx == 0)
                {
                    if (item.CheckState == CheckState.Checked)
                        gfx.DrawImage(checkOn, startXOffsetAbs + 4, bound.Top + (bound.Height - checkOn.Height) / 2, checkOn.Width, checkOn.Height);
                    else
                        gfx.DrawImage(checkOff, startXOffsetAbs + 4, bound.Top + (bound.Height - checkOff.Height) / 2, checkOff.Width, checkOff.Height);
                }
                columnFootprint += ListView.CheckColumnSize;
                // Advances by the checked image's width in either state; with a 16 pixel image, 15
                // becomes 35.
                startXOffsetAbs += 4 + checkOn.Width;
            }

            if(startXOffset != -1)
            { 
                if (item.Image != null)
                {
                    gfx.DrawImage(item.Image, startXOffsetAbs, bound.Top, item.Image.Width, item.Image.Height);
                    startXOffsetAbs += item.Image.Width;
                }
            }

            // Text Color
            bool disposeBrush = false;
            // Selection takes priority over hover when the text brush is chosen.
            SolidBrush itemBrush = listControl.fgColor;
            if (item.Selected)
                itemBrush = listControl.fgColor_sel;
            else if (item.OverSelected)
                itemBrush = listControl.fgColor_o;

            // Draw sub item image
            if (item.SubItems[subIdx].Image != null)
            {
                // The extra pixel leaves a one pixel gap between the image and the text.
                int offsetX  = item.SubItems[subIdx].Image.Width + 1;
                gfx.DrawImageUnscaled(item.SubItems[subIdx].Image,
                                    startXOffsetAbs,
                                    bound.Top + bound.Height / 2 - item.SubItems[subIdx].Image.Height / 2);
                startXOffsetAbs += offsetX;
            }

            // In the first column the StartXOffset is -1 so the text starts right after the images
            startXOffsetAbs = startXOffset == -1 ? startXOffsetAbs : Math.Max(startXOffsetAbs, bound.Left + startXOffset);

            // Text
            listControl.DrawString(gfx, item.SubItems[subIdx].Text, font, itemBrush,
                                new Rectangle(startXOffsetAbs, bound.Top, bound.Left + bound.Width - startXOffsetAbs, bound.Height), 
                                col.TextAlignment,
                                listControl.CellPaddingSize);

            // Bounds
            if (listControl.drawBounds)
                gfx.DrawLine(Colors.ListViewRowsPen, bound.Left, bound.Bottom, bound.Right, bound.Bottom);

            if (disposeBrush) itemBrush.Dispose();
        }

    }
}
