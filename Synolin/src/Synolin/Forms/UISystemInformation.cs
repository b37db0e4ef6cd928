using System;
using System.Drawing;

namespace Synolin.Forms
{
    /// <summary>
    /// What the host window tells the GUI about screens and the window itself, and the calls the
    /// GUI makes on that window. UIControl implements it.
    /// </summary>
    public interface UISystemInformation
    {
        Rectangle PrimaryScreen { get; }
        Rectangle[] AllScreens { get; }
        Rectangle GetWorkingArea(Rectangle rect);
        float[] GetScalingFactor();
        bool AskNativeDialog(string title, string message);
        void SetWinBound(Rectangle rect);
        void OnBackgroundMouseButton(int x, int y, bool isDown);
        void Invoke(Delegate m, params object[] pars);
        void Invalidate();
        void Update();
        void Refresh();
    }
}
