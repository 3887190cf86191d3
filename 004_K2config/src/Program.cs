using System;
using System.Threading;
using System.Windows.Forms;

namespace K2config
{
    /// <summary>
    /// Starts K2config: the main window, while holding one slot of the named semaphore by which the
    /// Updater counts the running instances.
    /// </summary>
    public static class Program
    {
        /// <summary>The Updater's count of instances: the same name and size as in its MainForm.</summary>
        public const int MaxInstanceCount = 100000;
        public static readonly Guid InstanceGuid = new Guid("{6d906a9d-2c85-4ca1-84c9-7ecbf8c09fa1}");

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, since it throws once one exists.
            Application.SetCompatibleTextRenderingDefault(false);
            Run();
        }

        /// <summary>Runs the main window; the semaphore slot is held until it closes.</summary>
        public static void Run()
        {
            using (Semaphore semaphore = new Semaphore(MaxInstanceCount, MaxInstanceCount, InstanceGuid.ToString()))
            {
                bool counted = semaphore.WaitOne(TimeSpan.Zero);
                try
                {
                    Application.Run(new MainForm());
                }
                finally
                {
                    if (counted)
                        semaphore.Release();
                }
            }
        }
    }
}
