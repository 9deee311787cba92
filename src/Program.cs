/*
 * Starts the launcher's main form only when no other process holds the named mutex; otherwise this
 * process exits immediately.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PantheonLauncher
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew;
            // The using block keeps the mutex owned until Application.Run returns, so a second
            // launch is refused while this window is open.
            using (Mutex mutex = new Mutex(true, "PantheonPatcher", out createdNew))
            {
                if (createdNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Form1());
                }
                else
                {
                    Environment.Exit(0);
                }
            }
        }
    }
}
