using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using PantheonLauncher.Properties;
using PantheonSOA;
using Xunit;

namespace PantheonLauncher.Tests
{
    /// <summary>
    /// Form1 and what it joins: the login chain, FirstRunForm, the install and Play, the options.
    /// </summary>
    public class LoginTests : LauncherTest
    {
        /// <summary>
        /// Opens Form1 on the UI thread and closes it when the test is done.
        /// </summary>
        private void WithForm1(Action<Form1> test)
        {
            Settings.Default.AppPath = Globals.AppPath;
            // Form1 is created inside Ui's Invoke, so it belongs to that thread and all later
            // access must go through form.Invoke.
            Form1 form = OnUi(Ui, () =>
            {
                var opened = new Form1();
                opened.Show();
                return opened;
            });

            try
            {
                test(form);
            }
            finally
            {
                // Runs in finally so the form is closed on its own thread even when the test
                // fails.
                form.Invoke(new MethodInvoker(form.Close));
            }
        }

        private static T OnUi<T>(Control control, Func<T> read)
        {
            // Control.Invoke runs read synchronously on the control's thread and returns its
            // result as object, hence the cast.
            return (T)control.Invoke(read);
        }

        private static void WaitFor(Control control, Func<bool> condition)
        {
            // At most 900 polls of 100 ms, about 90 seconds, each evaluating condition on the UI
            // thread.
            for (int i = 0; i < 900 && !OnUi(control, condition); i++)
            {
                Thread.Sleep(100);
            }

            // Checks once more so that a condition still false after the last poll fails the test
            // with "timed out".
            Assert.True(OnUi(control, condition), "timed out");
        }

        private static void LogIn(Form1 form, string password)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                Find<TextBox>(form, "userNameBox").Text = "player";
                Find<TextBox>(form, "passwordBox").Text = password;
                Find<Button>(form, "loginBtn").PerformClick();
            }));
        }

        [Fact]
        public void Form1LogsInInstallsThroughFirstRunFormAndPlays()
        {
            WithForm1(form =>
            {
                LogIn(form, "secret");
                WaitFor(form, () => Application.OpenForms["FirstRunForm"] != null);
                // The entry shows the server name with its load in parentheses, and the first
                // server is selected after login.
                Assert.Equal("Stand-in (Low)", OnUi(form, () => Find<ListBox>(form, "serverList").SelectedItem));

                form.Invoke(new MethodInvoker(() => Find<Button>(Application.OpenForms["FirstRunForm"], "SaveBtn").PerformClick()));
                WaitFor(form, () => Find<Label>(form, "statusLabel").Text == "Ready");

                Assert.Equal(Files(Path.Combine(Builds, "1.0.0.2")), Files(Globals.AppPath));
                Assert.True(OnUi(form, () => Find<Button>(form, "playBtn").Enabled));

                form.Invoke(new MethodInvoker(() =>
                {
                    Find<ListBox>(form, "serverList").SelectedIndex = 1;
                    Find<Button>(form, "playBtn").PerformClick();
                }));
                string played = Path.Combine(Globals.AppPath, "played.txt");
                WaitFor(form, () => File.Exists(played));
                // Index 1 picks the second server, so the arguments written to played.txt must
                // carry a 36-character session id and localhost:7778.
                Assert.Matches("^-session [0-9a-f-]{36} -server localhost:7778", File.ReadAllText(played));
            });
        }

        [Fact]
        public void Form1ShowsWhyALoginFailed()
        {
            WithForm1(form =>
            {
                using (var nothingListens = new ScriptedServer())
                {
                    // The empty password must be refused before any request is sent, which is why
                    // the scripted server sees no requests.
                    Settings.Default["LoginAddress"] = nothingListens.Address + "gameLogin";
                    LogIn(form, "");

                    Assert.Equal("Insufficient input length.  Please contact Customer Support.", OnUi(form, () => Find<Label>(form, "statusLabel").Text));
                    Assert.Empty(nothingListens.Requests);
                }

                PointAt(SampleServer);
                LogIn(form, "wrong");

                WaitFor(form, () => Find<Label>(form, "statusLabel").Text == "Invalid username or password.");
                // After a refused login the button must be usable again.
                Assert.True(OnUi(form, () => Find<Button>(form, "loginBtn").Enabled));
            });
        }

        [Fact]
        public void OptionsDlgAppliesConnectionsAndSegmentsUpTo32()
        {
            using (var dialog = new OptionsDlg(Settings.Default.MaxSpeed, 0, null, null))
            {
                Find<TextBox>(dialog, "Connections").Text = "20";
                // The value takes effect as soon as the text changes, without closing the dialog.
                Assert.Equal(20, ServicePointManager.DefaultConnectionLimit);

                TextBox segments = Find<TextBox>(dialog, "Segments");
                segments.Text = "16";
                Assert.Equal(16, Settings.Default.MaxThreads);
                segments.Text = "33";
                // 33 is above the limit of 32, so the earlier 16 is kept, and the reopened dialog
                // reads 16 back from the settings.
                Assert.Equal(16, Settings.Default.MaxThreads);
            }

            using (var reopened = new OptionsDlg(Settings.Default.MaxSpeed, 0, null, null))
            {
                Assert.Equal("16", Find<TextBox>(reopened, "Segments").Text);
            }
        }

        [Theory]
        [InlineData("Meet", -1, "Connection Error (Network)")]
        [InlineData("Meet", 3, "Refused.")]
        [InlineData("Greet", -1, "Connection Error (Diagnostic)")]
        [InlineData("ExchangeName", -1, "Invalid username or password.")]
        [InlineData("ExchangeCredentials", -1, "Refused.")]
        [InlineData("GetServerList", 0, "Invalid server list.")]
        [InlineData("Meet", 404, "Connection Error (Network)")]
        [InlineData("GetServerList", 404, "Invalid server list.")]
        public void ConnectivityReportsTheMessageOfTheStageThatFailed(string failingStage, int code, string expected)
        {
            // A real public key in XML form, since the Greet value is used to encrypt the name and
            // password sent in later stages.
            string publicKey = new RSACryptoServiceProvider(1024).ToXmlString(false);
            var values = new[] { ("Meet", "login-id"), ("Greet", publicKey), ("ExchangeName", ""), ("ExchangeCredentials", "session-id") };

            using (var server = new ScriptedServer())
            {
                // Code 404 leaves the failing stage unanswered, so its request fails with that HTTP status.
                foreach (var (stage, value) in values)
                {
                    bool fails = stage == failingStage;
                    if (!fails || code != 404)
                    {
                        // Stages before the failing one answer Code 1; the failing one answers the
                        // chosen code with "Refused.", and later stages are never reached.
                        server.Answer("/login/" + stage, JsonConvert.SerializeObject(new { Code = fails ? code : 1, Message = fails ? "Refused." : "", Value = value }));
                    }
                }

                if (failingStage != "GetServerList" || code != 404)
                {
                    // An empty body stands for an unusable server list; otherwise a one-entry list
                    // lets the chain succeed up to the failing stage.
                    server.Answer("/login/GetServerList", failingStage == "GetServerList" ? "" : "[{\"ServerName\":\"S\"}]");
                }

                LoginFinishedEventArgs result = null;
                var finished = new ManualResetEventSlim();
                new Connectivity(server.Address + "login", "", (s, e) => { result = e; finished.Set(); })
                    .Authenticate("player", "secret", "0011223344", "machine");

                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
                Assert.False(result.Success);
                Assert.Equal(expected, result.StatusMessage);
            }
        }

        [Fact]
        public void AreWeRunningLatestAgreesWithTheServicesLauncherVersion()
        {
            // Passes only when the launcher version that the login service reports agrees with the
            // running launcher's.
            Assert.True(Globals.AreWeRunningLatest());
        }

        [Fact]
        public void GetRemoteVersionGivesTheLatestBuildAfterLogin()
        {
            var finished = new ManualResetEventSlim();
            var connectivity = new Connectivity(SampleServer.LoginAddress, "", (s, e) => finished.Set());
            connectivity.Authenticate("player", "secret", "0011223344", "machine");
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));

            Globals.LoginGUID = connectivity.LoginID;

            Assert.Equal("1.0.0.2", Globals.GetRemoteVersion());
        }
    }
}
