/*
 * Holds the program's drawing palette as static read-only Color, SolidBrush and Pen fields,
 * grouped by what they paint: general surfaces, window frame, buttons, labels, text buttons, text
 * boxes, text, disabled controls, menus and list views. All fields are created once, when the
 * class is first used, in the order they are written, and every caller draws with the same shared
 * objects. Brushes and pens built from a Color field refer to that field, so they must stay below
 * it. ImageManager reads StdForeOverColor and StdForeSelectedColor to tint button images.
 */
using System.Drawing;

namespace Synolin.App.Win
{
	public class Colors
	{
/// <summary>
/// Every member is static, so an instance made here carries no state; the palette is reached
/// through the class name.
/// </summary>
public Colors ()
{
}
		/// <summary>
		/// Built from inline values rather than from a named Color field, so no Color field changes
		/// along with it.
		/// </summary>
		public static readonly SolidBrush OpenClose      = new SolidBrush( Color.FromArgb(96, 91, 87));

		/// <summary>
		/// StdForeColor, StdBackgroundColor and TextBoxBackColor hold the same values but are
		/// separate fields, so changing one leaves the others as they are.
		/// </summary>
		public static readonly Color StdForeColor        = Color.FromArgb(166, 168, 171);
		/// <summary>
		/// Also read by TextBoxForePen, TextFore2Brush and TextSelectForeBrush, and by ImageManager
		/// as the tint for pushed button images, so a change here reaches all of them.
		/// </summary>
		public static readonly Color StdForeSelectedColor= Color.FromArgb(65,65,67);
		/// <summary>
		/// ImageManager builds hover button images from this color with 50 added to each channel.
		/// </summary>
		public static readonly Color StdForeOverColor    = Color.FromArgb(229, 230, 231);
		public static readonly Color StdForeSelectedOverColor= Color.FromArgb(80,80,80);
		public static readonly Color StdBackgroundColor  = Color.FromArgb(166, 168, 171);
		public static readonly Color StdLightBackgroundColor  = Color.FromArgb(187, 189, 191);
		public static readonly Color StdBorderColor      = Color.FromArgb(89, 89, 91);
		public static readonly Color StdInnerBorderColor = Color.FromArgb(128, 129, 131);
		public static readonly Color StdControlBackgroundColor = Color.FromArgb(147, 148, 151);
		public static readonly Color StdGColor           = Color.FromArgb(255, 255, 255);

		/// <summary>
		/// Static initializers run top to bottom, so this brush sees StdBackgroundColor already
		/// set; moved above its color, it would be built from an empty Color whose ARGB value is
		/// zero.
		/// </summary>
		public static readonly SolidBrush StdBackgroundBrush      = new SolidBrush( StdBackgroundColor);
		public static readonly SolidBrush StdLightBackgroundBrush = new SolidBrush( StdLightBackgroundColor);
		public static readonly SolidBrush StdForeColorBrush       = new SolidBrush( StdForeColor);
		public static readonly SolidBrush StdForeOverBrush        = new SolidBrush( StdForeOverColor);
		public static readonly SolidBrush StdControlBackgroundBrush= new SolidBrush( StdControlBackgroundColor);
        public static readonly SolidBrush StdGBrush               = new SolidBrush(StdGColor);
		/// <summary>
		/// A Pen made from a color alone has a width of one unit.
		/// </summary>
		public static readonly Pen StdInnerBorderPen  = new Pen( StdInnerBorderColor);
		public static readonly Pen StdBorderPen       = new Pen( StdBorderColor);
		public static readonly Pen StdLightBackgroundPen = new Pen( StdLightBackgroundColor);
		public static readonly Pen StdControlBackgroundPen = new Pen( StdControlBackgroundColor);

        public static readonly Color SynolinRed = Color.FromArgb(255, 0, 42);

		public static readonly Color WinBack             = Color.FromArgb(170,172,174);
        public static readonly Color WinHeaderBack       = Color.FromArgb(229,230,231);
        public static readonly Color WinHeaderForeSmall  = Color.FromArgb(55,55,55);
        public static readonly Color WinHeaderForeLarge  = Color.FromArgb(0,0,0);
        public static readonly Color WinHeaderBackLarge  = Color.FromArgb(229,230,231);
        public static readonly Color WinHeaderForeDeselected  = Color.FromArgb(100,100,100);
        /// <summary>
        /// Color is a struct, so this takes the value WinHeaderBack has at initialization; both are
        /// read-only, so they stay equal.
        /// </summary>
        public static readonly Color WinHeaderBackDeselected  = WinHeaderBack;
        public static readonly Color WinBorderColor       = Color.FromArgb(88,88,87);
        /// <summary>
        /// Built from inline values equal to WinBorderColor instead of from that field, so the two
        /// must be changed together to stay the same.
        /// </summary>
        public static readonly Pen WinBorderPen = new Pen(Color.FromArgb(88, 88, 87));

        public static readonly Color ButtonForeColor = Color.FromArgb(255,255,255);
        public static readonly Color ButtonBackColor = Color.FromArgb(126,126,126);
        /// <summary>
        /// Same pattern as WinBorderPen: equal to ButtonBackColor but not built from it.
        /// </summary>
        public static readonly SolidBrush ButtonBackBrush = new SolidBrush(Color.FromArgb(126,126,126));
        public static readonly SolidBrush ButtonForeBrush = new SolidBrush(ButtonForeColor);
        public static readonly SolidBrush ButtonOverForeBrush = new SolidBrush(Color.FromArgb(200, 200, 200));
        public static readonly SolidBrush ButtonSelectedForeBrush = new SolidBrush(Color.FromArgb(65,65,67));
        /// <summary>
        /// The four-argument FromArgb takes alpha first; alpha 100 of 255 makes this fill about 39
        /// percent opaque, so what lies behind it shows through.
        /// </summary>
        public static readonly Color ButtonSelectedBack = Color.FromArgb(100,126,126,126);
        public static readonly SolidBrush ButtonSelectedBackBrush = new SolidBrush(ButtonSelectedBack);
        /// <summary>
        /// Alpha 50 of 255, about 20 percent opaque, with red 50 and no green or blue;
        /// ButtonDisabledFore below holds the same value as a separate field.
        /// </summary>
        public static readonly Color ButtonDisabledBack = Color.FromArgb(50,50,0,0);
        public static readonly SolidBrush ButtonDisabledBackBrush = new SolidBrush(ButtonDisabledBack);
        public static readonly Color ButtonDisabledFore = Color.FromArgb(50,50,0,0);
        public static readonly SolidBrush ButtonDisabledForeBrush = new SolidBrush(ButtonDisabledFore);

        public static readonly Color LabelForeColor = Color.FromArgb(0,0,0);
        public static readonly SolidBrush LabelForeBrush = new SolidBrush(LabelForeColor);
        public static readonly SolidBrush LabelForeDarkBrush = new SolidBrush(Color.FromArgb(78,78,78));

        public static readonly Color TextButtonForeDisabled = Color.FromArgb(150,150,150);
        public static readonly Color TextButtonForeColor = Color.FromArgb(229,230,231);
        public static readonly Color TextButtonForeColor_Selected = Color.FromArgb(52, 52, 5);
        public static readonly Color TextButtonBackColor = Color.FromArgb(168,168,168);
        public static readonly SolidBrush TextButtonForeBrush = new SolidBrush(TextButtonForeColor);
        public static readonly SolidBrush TextButtonForeBrush_Selected = new SolidBrush(TextButtonForeColor_Selected);
        /// <summary>
        /// The hover and disabled text-button brushes hold the same value, so hover and disabled
        /// text look alike until one of them is changed.
        /// </summary>
        public static readonly SolidBrush TextButtonForeBrush_Over = new SolidBrush(Color.FromArgb(150,150,150));
        public static readonly SolidBrush TextButtonForeBrush_Disabled = new SolidBrush(Color.FromArgb(150, 150, 150));
        public static readonly SolidBrush TextButtonBackBrush = new SolidBrush(TextButtonBackColor);

        public static readonly Color TextBoxForeColor = Color.FromArgb(242,243,243);
        public static readonly Color TextBoxBackColor = Color.FromArgb(166, 168, 171);
        public static readonly SolidBrush TextBoxSelectBackBrush = new SolidBrush(Color.FromArgb(0,0,0));
        public static readonly SolidBrush TextBoxForeBrush = new SolidBrush(TextBoxForeColor);
        public static readonly Pen TextBoxForeColorPen = new Pen(TextBoxForeColor);
        public static readonly SolidBrush TextBoxBackBrush = new SolidBrush(TextBoxBackColor);
        public static readonly Pen TextBoxForePen = new Pen(StdForeSelectedColor);

        public static readonly Color TextForeColor = Color.FromArgb(255, 255, 255);
        public static readonly Color TextBackColor = Color.FromArgb(123, 123, 123);
        public static readonly SolidBrush PriorityActiveBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
        public static readonly SolidBrush PriorityInactiveBrush = new SolidBrush(Color.FromArgb(97, 97, 97));
        public static readonly SolidBrush TextFore2Brush = new SolidBrush(StdForeSelectedColor);
        public static readonly SolidBrush TextForeBrush = new SolidBrush(TextForeColor);
        public static readonly SolidBrush TextBackBrush = new SolidBrush(TextBackColor);
        public static readonly Pen TextForePen = new Pen(TextForeColor);
        public static readonly SolidBrush TextSelectForeBrush = new SolidBrush(StdForeSelectedColor);
        public static readonly SolidBrush TextSelectBackBrush = new SolidBrush(Color.FromArgb(200,200,200));

        /// <summary>
        /// ControlDisabledBackColor below equals StdControlBackgroundColor in value but is a
        /// separate field.
        /// </summary>
        public static readonly Color ControlDisabledForeColor = Color.FromArgb(255, 255, 255);
        public static readonly SolidBrush ControlDisabledForeBrush = new SolidBrush(ControlDisabledForeColor);
        public static readonly Color ControlDisabledBackColor = Color.FromArgb(147, 148, 151);
        public static readonly SolidBrush ControlDisabledBackBrush = new SolidBrush(ControlDisabledBackColor);
        /// <summary>
        /// Same value as StdForeSelectedColor, but built from inline values, so it does not follow
        /// that field.
        /// </summary>
        public static readonly Pen ControlFocusBorderPen = new Pen(Color.FromArgb(65,65,67));
        public static readonly Pen ControlBorderPen = new Pen( Color.FromArgb(156, 156, 156));

        public static readonly SolidBrush MenuTitleForeBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
        public static readonly SolidBrush MenuTitleBackBrush = new SolidBrush(Color.FromArgb(113, 113, 113));
        public static readonly SolidBrush MenuBarBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Alpha 100 over a dark gray, so the selection tints the item behind it rather than
        /// covering it.
        /// </summary>
        public static readonly SolidBrush MenuSelectBrush = new SolidBrush(Color.FromArgb(100,50,50,50));
        public static readonly SolidBrush MenuForeSelectBrush = new SolidBrush(Color.FromArgb(65,65,67));
        public static readonly SolidBrush MenuForeBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
        public static readonly SolidBrush MenuForeDisabledBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
        public static readonly SolidBrush MenuBackBrush = new SolidBrush(Color.FromArgb(147, 148, 151));
        public static readonly SolidBrush MenuNextLevelBrush = new SolidBrush(Color.White);

        /// <summary>
        /// The list view background, item background and ListViewItemOverBackBrush all hold the
        /// same value, so with these settings hover does not change an item's fill.
        /// </summary>
        public static readonly Color ListViewBackColor= Color.FromArgb(229,230,231);
        public static readonly Color ListViewItemBackColor= Color.FromArgb(229, 230, 231);
        /// <summary>
        /// Same value as StdLightBackgroundColor and DisabledBrush, each defined separately.
        /// </summary>
        public static readonly Color ListViewItemSelectedBackColor = Color.FromArgb(187, 189, 191);
        public static readonly Color ListViewItemSelectedForeColor = Color.White;
        /// <summary>
        /// Same value as ControlBorderPen, built separately.
        /// </summary>
        public static readonly Pen ListViewBorderPen = new Pen(Color.FromArgb(156, 156, 156));
        public static readonly Pen ListViewRowsPen = new Pen(Color.FromArgb(127, 127, 127));
        public static readonly Pen ListViewItemBackPen = new Pen(ListViewItemBackColor);
        public static readonly Pen ListViewItemSelectedBackPen = new Pen(ListViewItemSelectedBackColor);
        public static readonly SolidBrush ListViewHeaderForeBrush = new SolidBrush(Color.FromArgb(65, 65, 67));
        public static readonly SolidBrush ListViewHeaderBackBrush = new SolidBrush(Color.FromArgb(229, 230, 231));
        public static readonly SolidBrush ListViewHeaderSelectBackBrush = new SolidBrush(Color.FromArgb(229, 230, 231));
        public static readonly SolidBrush ListViewHeaderSelectForeBrush = new SolidBrush(Color.FromArgb(65, 65, 67));
        public static readonly SolidBrush ListViewHeaderAlternativeForeBrush = new SolidBrush(Color.FromArgb(65, 65, 67));
        public static readonly SolidBrush ListViewItemSelectedBackBrush = new SolidBrush(ListViewItemSelectedBackColor);
        public static readonly SolidBrush ListViewItemOverBackBrush = new SolidBrush(Color.FromArgb(229, 230, 231));
        public static readonly SolidBrush ListViewItemBackBrush = new SolidBrush(ListViewItemBackColor);
        public static readonly SolidBrush ListViewItemForeSelectBrush = new SolidBrush(Color.FromArgb(65, 65, 67));
        public static readonly SolidBrush ListViewForeAlternativeBrush = new SolidBrush(Color.FromArgb(141, 141, 141));
        public static readonly SolidBrush ListViewForeAlternativeSelectedBrush = new SolidBrush(Color.FromArgb(65, 65, 67));
        public static readonly SolidBrush ListViewBackBrush = new SolidBrush(ListViewBackColor);
        public static readonly Color ListViewForeColor = Color.FromArgb(147, 148, 151);
        public static readonly SolidBrush ListViewForeBrush = new SolidBrush(ListViewForeColor);
        public static readonly SolidBrush DisabledBrush = new SolidBrush( Color.FromArgb(187, 189, 191));

        public static readonly SolidBrush ListViewBarForeBrush = new SolidBrush(Color.FromArgb(209, 209, 209));
        public static readonly SolidBrush ListViewBarSelectedBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
        public static readonly SolidBrush ListViewBarBackBrush = new SolidBrush(Color.FromArgb(157, 157, 157));
    }
}
