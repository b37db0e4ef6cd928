namespace Weldatix.Installer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using log4net;


    class ScreenUtility
    {
         public enum DeviceCap { Pixels = 10, MonitorPixels = 0x75, LOGPIXELSX = 0x58, LOGPIXELSY = 0x5A }
        protected static ILog log = LogManager.GetLogger(typeof(LoadingForm));
        private static float fontScaling;
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public static float getScalingFactor()
        {
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();

            int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);

            // 96 is the logical DPI at 100% scaling; e.g. 144 dpi gives 1.5.
            float ScreenScalingFactor = (float)LogicalScreenHeight / 96;
            return ScreenScalingFactor;
        }


        /// <summary>
        /// <para>[EN] - This feature will resize the Form to best suit the screen and resolution being used <br /></para> 
        /// <para>[IT] - Questa funzione effettua il ridimensionamento dei form in base alla risoluzione che l'utente sta utilizzando <br /></para> 
        /// <para>[ES] - Esta función hará que el Form se ajuste a la medida de pantalla y resolución que se está utilizando <br /></para> 
        /// </summary>
        /// <param name="form"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public static void fitFormToScreen(Form form, int w, int h)
        {
            // Must be set before the controls are walked, since their fonts are divided by it.
            fontScaling = getScalingFactor();
            // Scales by primary screen size over design size w x h; e.g. 1920 wide against 1280
            // gives 1.5. The int cast truncates.
            form.Height = (int)(form.Height * ((float)Screen.PrimaryScreen.Bounds.Size.Height / h));
            form.Width = (int)(form.Width * ((float)Screen.PrimaryScreen.Bounds.Size.Width / w));

            // Unlike control fonts, the form font follows the width ratio without the DPI
            // division.
            form.Font = new Font(form.Font.FontFamily, form.Font.Size * Screen.PrimaryScreen.Bounds.Size.Width / w);


            // Each child recurses into its own children, so nested controls are scaled too.
            foreach (Control cntrl in form.Controls)
            {
                fitControlsToScreen(cntrl, w, h);
            }
        }

        /// <summary>
        /// <para>[EN] - Uses the function above to resize Controls </para> 
        /// <para>[ES] - Esta función hará que los Controles se ajusten a la medida de pantalla y resolución que se está utilizando</para> 
        /// </summary>
        /// <param name="cntrl"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        private static void fitControlsToScreen(Control cntrl, int w, int h)
        {
      
            //Resize Height
            if (Screen.PrimaryScreen.Bounds.Size.Height != h)
            {
                cntrl.Height = (int)(cntrl.Height * ((float)Screen.PrimaryScreen.Bounds.Size.Height / h));
                cntrl.Top = (int)(cntrl.Top * ((float)Screen.PrimaryScreen.Bounds.Size.Height / h));
            }

            //Resize Width
            if (Screen.PrimaryScreen.Bounds.Size.Width != w)
            {
                cntrl.Width = (int)(cntrl.Width * ((float)Screen.PrimaryScreen.Bounds.Size.Width / w));
                cntrl.Left = (int)(cntrl.Left * ((float)Screen.PrimaryScreen.Bounds.Size.Width / w));


                // E.g. 9pt, width ratio 1.5, scaling 1.5 keeps 9pt. Fonts change only when the
                // width differs.
                cntrl.Font = new Font(cntrl.Font.FontFamily, cntrl.Font.Size * Screen.PrimaryScreen.Bounds.Size.Width / w / fontScaling);
            }

            //call of internal controls
            foreach (Control nextCntrl in cntrl.Controls) fitControlsToScreen(nextCntrl, w, h);
 
        }
    }
}
