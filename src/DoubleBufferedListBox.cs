/*
 * A ListBox that paints through an off-screen buffer to cut flicker, and repaints fully whenever
 * it is resized.
 */
using System.Windows.Forms;

namespace PantheonLauncher
{
    public class DoubleBufferedListBox : ListBox
    {
        public DoubleBufferedListBox()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }
    }
}
