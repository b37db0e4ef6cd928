using System.Windows.Forms;

namespace Weldatix.Installer
{
    public class ExtendedWebBrowser : WebBrowser
    {
        // WM_PARENTNOTIFY is PERHAPS the relevant Message here:
        // http://msdn.microsoft.com/en-us/library/ms632616
        private const int WM_PARENTNOTIFY = 528;
        private const int WM_DESTROY = 2;
        
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Handled messages go to DefWndProc rather than base.WndProc, bypassing
                // WebBrowser's own handling of this message.
                case (WM_PARENTNOTIFY):
                    {
                        // Skipped in the designer so the design surface isn't closed.
                        if (!this.DesignMode)
                        {
                            // WParam == WM_DESTROY is perhaps as sensible a check as any
                            // there are probably other WParams that are useful too
                            if (m.WParam.ToInt32() == WM_DESTROY)
                            {
                                // Close the hosting form when the browser window is destroyed
                                Form parent = this.Parent as Form;
                                // Only a direct parent Form is closed; any other container stays
                                // open.
                                if (parent != null)
                                {
                                    parent.Close();
                                }    
                            }
                        }

                        // Pass on message
                        DefWndProc(ref m);

                        break;
                    }
                default:
                    {
                        base.WndProc(ref m);
                        break;
                    }
            }
        }
    }
}
