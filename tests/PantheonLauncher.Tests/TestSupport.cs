using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using PantheonLauncher.Properties;
using StandInServer;
using Xunit;

// The launcher keeps its state in statics (Globals, ChunkDownloader, Settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PantheonLauncher.Tests
{
    /// <summary>
    /// Each test gets a fresh game folder and temp folder, no stored packs beside the exe, and the
    /// launcher pointed at the stand-in server with the sample builds of stubs/builds.
    /// </summary>
    public abstract class LauncherTest : IDisposable
    {
        /// <summary>
        /// Mono's WinForms posts every completion (WebClient's among them) to the thread that made
        /// the process's first control, so that is a UI thread that runs for the whole test run.
        /// </summary>
        protected static readonly Control Ui = StartUiThread();
        public static readonly string Builds = Path.Combine(FindRoot(), "stubs", "builds");
        private static readonly Lazy<Server> server = new Lazy<Server>(() => StartServer(Builds));
        protected static Server SampleServer => server.Value;

        protected readonly string Work = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid().ToString("N"));
        protected readonly CircularProgressBar.CircularProgressBar ProgressBar = new CircularProgressBar.CircularProgressBar();
        protected readonly Label Status = new Label(), DataRate = new Label(), ToGo = new Label();

        protected LauncherTest()
        {
            PointAt(SampleServer);
            Globals.AppPath = Path.Combine(Work, "App");
            Globals.TempPath = Path.Combine(Work, "Temp");
            Globals.ABORT = Globals.FATAL_ERROR = false;
            foreach (string bin in Directory.GetFiles(Globals.GetEXEPath(), "*.bin"))
            {
                File.Delete(bin);
            }
        }

        public void Dispose()
        {
            Globals.ABORT = true;
            Thread.Sleep(200);
            try { Directory.Delete(Work, true); } catch (IOException) { }
        }

        private static Control StartUiThread()
        {
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    control = new Control();
                    IntPtr handle = control.Handle;
                }
                finally
                {
                    // Without a display the tests then fail rather than wait for ever.
                    ready.Set();
                }

                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        public static Server StartServer(string builds)
        {
            var servers = new[] { new KeyValuePair<string, string>("Stand-in", "localhost:7777"), new KeyValuePair<string, string>("Second", "localhost:7778") };
            return new Server(FreePort(), builds, new Dictionary<string, string> { ["player"] = "secret" }, servers: servers);
        }

        protected static void PointAt(Server server)
        {
            Settings.Default["LoginAddress"] = server.LoginAddress;
            Settings.Default["BuildsAddress"] = server.BuildsAddress;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "builds")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            return dir;
        }

        /// <summary>
        /// Runs a worker that ends by calling onDone, and waits for it.
        /// </summary>
        protected static void RunToEnd(Action<Action> start)
        {
            var done = new ManualResetEventSlim();
            start(done.Set);
            Assert.True(done.Wait(TimeSpan.FromSeconds(90)), "the worker did not finish");
        }

        protected void InstallWithPacks(string latest, string current)
        {
            var chart = new Chart();
            chart.Series.Add(new Series("Series1"));
            RunToEnd(onDone => new Win_PatchNew().Run(false, latest, current, ProgressBar, Status, DataRate, ToGo, chart, onDone));
        }

        /// <summary>
        /// Path -> content of every file under a folder, paths with '/'.
        /// </summary>
        protected static Dictionary<string, string> Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .ToDictionary(f => f.Substring(folder.Length + 1).Replace('\\', '/'), f => Convert.ToBase64String(File.ReadAllBytes(f)));
        }

        protected static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }

    /// <summary>
    /// An HTTP server whose answers a test scripts: each path answers the next of its bodies, the
    /// last one again and again, and counts its requests.
    /// </summary>
    public sealed class ScriptedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Queue<byte[]>> answers = new ConcurrentDictionary<string, Queue<byte[]>>();
        public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
        public readonly string Address = "http://127.0.0.1:" + LauncherTest.FreePort() + "/";

        public ScriptedServer()
        {
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath.Replace("//", "/");
                        Requests.AddOrUpdate(path, 1, (_, n) => n + 1);
                        if (answers.TryGetValue(path, out Queue<byte[]> queue))
                        {
                            byte[] body = queue.Count > 1 ? queue.Dequeue() : queue.Peek();
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }

                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // closed
                }
            }) { IsBackground = true }.Start();
        }

        public void Answer(string path, params byte[][] bodies)
        {
            answers[path] = new Queue<byte[]>(bodies);
        }

        public void Answer(string path, string body)
        {
            Answer(path, Encoding.UTF8.GetBytes(body));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
