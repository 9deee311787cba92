using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using PantheonLauncher.Properties;
using PantheonSOA;

namespace PantheonLauncher
{
    /// <summary>
    /// The login window. It logs the player in, lists the servers, installs, updates or verifies
    /// the game and starts it.
    /// </summary>
    public partial class Form1 : Form
    {
        private Connectivity connectivity;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Mono saves a user setting left at its default as "", so an empty AppPath gets its default back.
            if (Settings.Default.AppPath == "")
            {
                Settings.Default.AppPath = (string)Settings.Default.Properties["AppPath"].DefaultValue;
            }

            // CheckForValidInstallLocation needs a rooted path.
            Globals.AppPath = Path.GetFullPath(Settings.Default.AppPath);
            Globals.TempPath = Path.Combine(Globals.GetEXEPath(), "Temp");
            userNameBox.Text = Settings.Default.UserName;

            // The launcher is out of date and the user was sent to the new one.
            if (!Globals.AreWeRunningLatest() && Globals.ABORT_READY)
            {
                Close();
            }
        }

        private void loginBtn_Click(object sender, EventArgs e)
        {
            loginBtn.Enabled = false;
            playBtn.Enabled = false;
            serverList.Items.Clear();
            statusLabel.Text = "Logging in...";

            string macAddress = NetworkInterface.GetAllNetworkInterfaces().Select(o => o.GetPhysicalAddress().ToString()).FirstOrDefault(o => o.Length > 0) ?? "";

            connectivity = new Connectivity(Settings.Default.LoginAddress, "", Connectivity_Finished);
            connectivity.Authenticate(userNameBox.Text, passwordBox.Text, macAddress, Environment.MachineName, Globals.GetLocalVersion());
        }

        /// <summary>
        /// Raised at once for a local failure, else from a request's completion.
        /// </summary>
        private void Connectivity_Finished(object sender, LoginFinishedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => Connectivity_Finished(sender, e)));
                return;
            }

            if (!e.Success)
            {
                statusLabel.Text = e.StatusMessage;
                loginBtn.Enabled = true;
                return;
            }

            Globals.LoginGUID = connectivity.LoginID;
            Settings.Default.UserName = userNameBox.Text;
            Settings.Default.Save();

            foreach (PWSServerList server in e.ServerList)
            {
                serverList.Items.Add(server.ServerName + " (" + server.ServerLoad + ")");
            }

            if (serverList.Items.Count > 0)
            {
                serverList.SelectedIndex = 0;
            }

            statusLabel.Text = "Logged in.";

            if (Globals.GetLocalVersion() == "0.0.0")
            {
                new FirstRunForm(this).Show(this);
            }
            else
            {
                StartDownload(false, false);
            }
        }

        /// <summary>
        /// Installs or updates the game when firstRun is set or the installed build is not the
        /// latest; otherwise verifies the installed files and repairs those that differ.
        /// </summary>
        public void StartDownload(bool fake, bool firstRun)
        {
            // Installing deletes every file of the game folder, the launcher's own among them.
            if (Globals.CheckForLauncher(Globals.AppPath))
            {
                statusLabel.Text = "The game folder holds the launcher. Choose another game folder.";
                return;
            }

            if (!Globals.CheckAppFilesForLocking(Globals.AppPath))
            {
                Globals.TryGrantingAccess(Globals.AppPath);
            }

            string remoteVersion = Globals.GetRemoteVersion();
            if (remoteVersion == "")
            {
                statusLabel.Text = "The game's version could not be read. Please try again later.";
                return;
            }

            string localVersion = Globals.GetLocalVersion();
            Action onDone = () => OnUpdateDone(remoteVersion);

            playBtn.Enabled = false;

            if (firstRun || localVersion != remoteVersion)
            {
                new Win_PatchNew().Run(fake, remoteVersion, localVersion, progressBar, statusLabel, dataRateLabel, toGoLabel, speedChart, onDone);
            }
            else
            {
                new Win_HashLocal().Run(progressBar, statusLabel, dataRateLabel, toGoLabel, manifest => new Win_Patcher().Run(manifest, remoteVersion, progressBar, statusLabel, dataRateLabel, toGoLabel, onDone));
            }
        }

        private void OnUpdateDone(string remoteVersion)
        {
            bool ready = Globals.GetLocalVersion() == remoteVersion && !Globals.FATAL_ERROR;

            Invoke(new MethodInvoker(() =>
            {
                progressBar.Visible = false;
                statusLabel.Text = ready ? "Ready" : "The update failed. Please log in again to retry.";
                playBtn.Enabled = ready;
                loginBtn.Enabled = !ready;
            }));
        }

        private void playBtn_Click(object sender, EventArgs e)
        {
            PWSServerList server = connectivity.ServerList[serverList.SelectedIndex];

            Globals.RunAppBackground(Path.Combine(Globals.AppPath, "Pantheon.exe"), Globals.AppPath, "-session " + connectivity.GameSessionGUID + " -server " + server.ServerAddress, ProcessWindowStyle.Normal);
        }

        private void optionsBtn_Click(object sender, EventArgs e)
        {
            new OptionsDlg(Settings.Default.MaxSpeed, 0, null, null).ShowDialog(this);
        }

        /// <summary>
        /// The workers check ABORT and stop.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Globals.ABORT = true;
        }
    }
}
