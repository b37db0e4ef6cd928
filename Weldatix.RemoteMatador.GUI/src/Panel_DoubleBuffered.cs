/*
 * A Panel that turns on the WinForms DoubleBuffered setting when it is constructed, so painting
 * goes through an off-screen buffer, and that disposes its component container when it is
 * disposed.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    public class Panel_DoubleBuffered : Panel
    {
        private System.ComponentModel.IContainer components = null;

        public Panel_DoubleBuffered()
        {
            InitializeComponent();

            this.DoubleBuffered = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }



}
