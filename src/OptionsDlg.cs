/*
 * Lets the user tune download concurrency. There are two text boxes, and each one applies its
 * value on every text change, with no separate apply step. The per-file segment count must be a
 * whole number from 1 to 32 and is saved to the application settings at once. The connection count
 * must be positive and is written to the process-wide HTTP connection limit. The OK button only
 * closes the form.
 */
namespace PantheonLauncher
{
    public partial class OptionsDlg : System.Windows.Forms.Form
    {
        public OptionsDlg(int currentSpeed, int downloadThreshold, System.Action<int> speedCallback, System.Action<int> patchThreshold)
        {
            // InitializeComponent sets Segments from the saved MaxThreads setting and Connections
            // to 32 before attaching their TextChanged handlers, so opening the dialog changes no
            // setting.
            this.InitializeComponent();
        }

        private void speedMax_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void okBtn_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void speed100_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void OnChange()
        {
        }

        private void speed500_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed1000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed5000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed10000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed20000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed50000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void speed100000_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChange();
        }

        private void OptionsDlg_Load(object sender, System.EventArgs e)
        {

        }

        private void OptionsDlg_Shown(object sender, System.EventArgs e)
        {

        }

        private void PatchSizeThreshold_ValueChanged(object sender, System.EventArgs e)
        {

        }

        private void Segments_TextChanged(object sender, System.EventArgs e)
        {
            int max;
            // This runs on every keystroke: typing "16" stores 1 and then 16. Text such as "0",
            // "33", "abc" or an empty box is ignored, and the last valid value stays in effect.
            if (int.TryParse(Segments.Text, out max) && max > 0 && max <= 32)
            {
                Properties.Settings.Default.MaxThreads = max;
                Properties.Settings.Default.Save();
            }
        }

        private void Connections_TextChanged(object sender, System.EventArgs e)
        {
            int max;
            if (int.TryParse(Connections.Text, out max) && max > 0)
            {
                // This has no upper bound and is not saved by this handler. The .NET limit applies
                // to service points created after the change.
                System.Net.ServicePointManager.DefaultConnectionLimit = max;
            }
        }
    }
}
