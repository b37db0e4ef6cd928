/*
 * Static helpers that draw editor chrome through UIGraphics: boxes with rounded top, bottom, both
 * or no corners, partial rounded outlines, expand/collapse triangles and check boxes. The partly
 * rounded shapes draw a full rounded rectangle and then paint over the corners that should stay
 * square. Every call makes its own pens and brushes from its arguments, and nothing is stored
 * between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    public class ComponentRenderer
    {
        /// <summary>
        /// Chooses the shape from the two flags: top only, both, bottom only, or neither. Neither
        /// gives a plain outline with no fill. The border uses BorderBottomColor and the fill uses
        /// BackgroundColor.
        /// </summary>
        public static void DrawEditorEntity(UIGraphics g, Style style, Rectangle rect, bool roundTop, bool roundBottom) {
            if (roundTop && !roundBottom) DrawRoundTopBorder(g, new Pen(style.BorderBottomColor), new SolidBrush(style.BackgroundColor), rect, style.BorderRadius);
            else if (roundTop & roundBottom) DrawRound(g, new Pen(style.BorderBottomColor), new SolidBrush(style.BackgroundColor), rect, style.BorderRadius);
            else if (!roundTop & roundBottom) {
                DrawRoundBottomBorder(g, new Pen(style.BorderBottomColor), new SolidBrush(style.BackgroundColor), rect, style.BorderRadius);
            }
            else {
                g.DrawRectangle(new Pen(style.BorderBottomColor), rect);
            }
        }

        /// <summary>
        /// Fills and outlines a rounded rectangle one pixel wider than rect. It then covers the
        /// lowest 8 pixels with the background and redraws the square sides and the bottom edge, so
        /// only the top corners look rounded. This hides the bottom rounding only where that
        /// rounding fits inside the 8-pixel strip.
        /// </summary>
        public static void DrawRoundTopBorder(UIGraphics g, Pen borderPen, SolidBrush bk, Rectangle rect, float ray)
        {
            RectangleF r = rect;
            g.FillRoundRectangle(bk, new RectangleF(r.Left, r.Top, r.Width + 1, r.Height), ray);
            g.DrawRoundRectangle(borderPen, new RectangleF(r.Left, r.Top, r.Width + 1, r.Height), ray);
            RectangleF newBottom = new RectangleF(r.Left, r.Bottom - 8, r.Width + 1, 8);
            g.FillRectangle(bk, newBottom);

            g.DrawLine(borderPen, r.Left, r.Bottom - 8, r.Left, r.Bottom);
            g.DrawLine(borderPen, r.Right + .5f, r.Bottom - 8, r.Right + .5f, r.Bottom);
            g.DrawLine(borderPen, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
        }

        /// <summary>
        /// Works like DrawRoundTopBorder, turned upside down. A 10-pixel strip, inset one pixel on
        /// each side, covers the top corners. Then the sides are redrawn down to ray pixels and the
        /// top edge is drawn. For rect at X 0 with width 100, newTop spans 1 to 99, so the right
        /// side is drawn at x 99.
        /// </summary>
        public static void DrawRoundBottomBorder(UIGraphics g, Pen borderPen, SolidBrush bk, Rectangle rect, float ray) {
            Rectangle r = rect;
            g.FillRoundRectangle(bk, new RectangleF(r.Left, r.Top, r.Width, r.Height), ray);
            g.DrawRoundRectangle(borderPen, new RectangleF(r.Left, r.Top, r.Width, r.Height), ray);
            Rectangle newTop = new Rectangle(r.Left + 1, r.Top, r.Width - 2, 10);
            g.FillRectangle(bk, newTop);

            g.DrawLine(borderPen, r.Left, r.Top, r.Left, r.Top + ray);
            g.DrawLine(borderPen, newTop.Right, r.Top, newTop.Right, r.Top + ray);
            g.DrawLine(borderPen, r.Left, r.Top, newTop.Right, r.Top);
        }

        public static void DrawRound(UIGraphics g, Pen borderPen, SolidBrush bk, Rectangle rect, float ray) {
            Rectangle r = rect;
            g.FillRoundRectangle(bk, new RectangleF(r.Left, r.Top, r.Width, r.Height), ray);
            g.DrawRoundRectangle(borderPen, new RectangleF(r.Left, r.Top, r.Width, r.Height), ray);
        }

        /// <summary>
        /// Outlines only the left side and the bottom, with a curved bottom-left corner. With ray
        /// 8, size is 4, so the curve passes through (Left, Bottom-24), (Left, Bottom-4), (Left+4,
        /// Bottom) and (Left+8, Bottom), and the straight line runs on from Left+8 to Right.
        /// </summary>
        public static void DrawRoundBegin(UIGraphics g, Pen borderPen, SolidBrush bk, Rectangle rect, float ray) {
            Rectangle r = rect;
            int size = (int)(ray / 2);
            Point[] ps = { new Point(rect.Left, rect.Bottom - 6*size), new Point(rect.Left, rect.Bottom - size), new Point(rect.Left + size, rect.Bottom), new Point(rect.Left + size * 2, rect.Bottom) };
            g.DrawCurve(borderPen, ps, 1f);
            g.DrawLine(borderPen, rect.Left + size * 2, rect.Bottom, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Mirrors DrawRoundBegin on the right: the curve bends into the bottom-right corner, and
        /// the bottom line stops at Right minus 2*size.
        /// </summary>
        public static void DrawRoundEnd(UIGraphics g, Pen borderPen, SolidBrush bk, Rectangle rect, float ray) {
            int size = (int)(ray / 2);
            Point[] ps = { new Point(rect.Right, rect.Bottom - 6*size), new Point(rect.Right, rect.Bottom - size), new Point(rect.Right - size, rect.Bottom), new Point(rect.Right - size * 2, rect.Bottom) };
            g.DrawCurve(borderPen, ps, 1f);
            g.DrawLine(borderPen, rect.Left, rect.Bottom, rect.Right - size * 2, rect.Bottom);
        }

        public static void DrawOpenClose(UIGraphics g, SolidBrush brush, Point loc, bool open, bool bigMode = false) {
            // Point is a struct, so moving it up one pixel leaves the caller's point unchanged.
            loc.Y--;
            PointF[] track;
            // Small mode draws a 9-pixel triangle around loc+4.5. Big mode draws an 18-pixel
            // triangle around loc+10, covering loc+1 to loc+19. Open points down and closed points
            // right.
            if (!bigMode) {
                float x = loc.X + 4.5f;
                float y = loc.Y + 4.5f;
                if (open)
                    track = new PointF[] { new PointF(x - 4.5f, y - 4.5f), new PointF(x + 4.5f, y - 4.5f), new PointF(x, y + 4.5f) };
                else
                    track = new PointF[] { new PointF(x - 4.5f, y - 4.5f), new PointF(x - 4.5f, y + 4.5f), new PointF(x + 4.5f, y) };
            } else {
                int x = loc.X + 10;
                int y = loc.Y + 10;
                if (open)
                    track = new PointF[] { new Point(x - 9, y - 9), new Point(x + 9, y - 9), new Point(x, y + 9) };
                else
                    track = new PointF[] { new Point(x - 9, y - 9), new Point(x - 9, y + 9), new Point(x + 9, y) };
            }
            g.FillPolygon(brush, track);
        }

        /// <summary>
        /// Disegna un checkbox con la posizione specificata. La larghezza colonna verrà determinata in automatico dal font.
        /// </summary>
        /// <returns>Rettangolo del checkbox disegnato</returns>
        public static Rectangle DrawCheckBox(UIGraphics g, Font font, Pen fg, SolidBrush bg, Rectangle rect, bool isChecked, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left) {
            // The box side is the font size cut to whole pixels, for example 8.25 gives 8, or 7
            // when there is no font.
            int size = 7;
            if (font != null) size = (int)font.Size;

            int htrim = size;

            // With rect height 20 and size 9, yOffset is 5.
            int yOffset = (rect.Height - size) / 2;
            Rectangle r;
            switch (horizontalAlignment) {
                case HorizontalAlignment.Center:
                    r = new Rectangle(rect.Left + rect.Width / 2 - htrim / 2, rect.Top + yOffset, htrim, size);
                    break;
                case HorizontalAlignment.Right:
                    r = new Rectangle(rect.Right - htrim, rect.Top + yOffset, htrim, size);
                    break;
                default:
                    r = new Rectangle(rect.Left, rect.Top + yOffset, htrim, size);
                    break;
            }

            if (fg == null) fg = new Pen(Color.FromArgb(70, 70, 70));
            if (bg == null) bg = new SolidBrush(Color.FromArgb(255, 255, 255));

            Pen checkmark = new Pen(Color.FromArgb(160, 160, 160));

            g.FillRoundRectangle(bg, r, 3);
            g.DrawRoundRectangle(fg, r, 3);

            // Sets where the long stroke of the tick ends below the top: size 9 gives round(1.8) =
            // 2.
            int disp = (int)Math.Round(size / 5F);

            int b = 2;
            if (isChecked) {
                //Double size check
                if (size > 7) {
                    // Boxes larger than 7 pixels get a light grey doubled tick. b grows to 3,
                    // which pulls the main tick further inside.
                    g.DrawLine(checkmark, r.Left + 3, r.Top + r.Height * .5f - 1, r.Left + r.Width * .4f, r.Bottom - 3);
                    g.DrawLine(checkmark, r.Right - 3, r.Top + disp, r.Left + r.Width * .4f, r.Bottom - 3);
                    g.DrawLine(checkmark, r.Left + 2, r.Top + r.Height * .5f, r.Left + r.Width * .4f, r.Bottom - 2);
                    g.DrawLine(checkmark, r.Right - 2, r.Top + disp + 1, r.Left + r.Width * .4f, r.Bottom - 2);
                    g.DrawLine(checkmark, r.Left + 2, r.Top + r.Height * .5f - 1, r.Left + 3, r.Top + r.Height * .5f - 1);
                    b = 3;
                }

                // The main tick runs from the left middle down to 40% of the width, then up to the
                // right.
                g.DrawLine(fg, r.Left + b, r.Top + r.Height * .5f, r.Left + r.Width * .4f, r.Bottom - b);
                g.DrawLine(fg, r.Right - b + 1, r.Top + disp, r.Left + r.Width * .4f, r.Bottom - b);
            }

            return r;
        }

        /// <summary>
        /// Disegna un Radio button con la posizione specificata. La larghezza colonna verrà determinata in automatico dal font.
        /// </summary>
        /// <returns>Rettangolo del controllo disegnato</returns>
        public static Rectangle DrawRadio(UIGraphics g, Font font, Pen fg, SolidBrush bg, Rectangle rect, bool isChecked) {
            // Reuses DrawCheckBox with left alignment, so it draws the same square box and tick.
            return DrawCheckBox(g, font, fg, bg, rect, isChecked, HorizontalAlignment.Left);
        }
    }
}
