/*
 * Sets a control's Text from any thread, going through a blocking Invoke onto the UI thread when
 * it is called from another thread.
 */
using System.Windows.Forms;

namespace PantheonLauncher
{
    public static class ControlExtensions
    {
        public static void UpdateTextThreadSafe(this Control control, string text)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new MethodInvoker(() => { control.Text = text; }));
            }
            else
            {
                control.Text = text;
            }
        }
    }
}
