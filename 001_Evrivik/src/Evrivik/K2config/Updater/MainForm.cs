/*
 * Replaces files in the executable's folder with copies staged in its "updater" subfolder, once no
 * K2config instance is counted as running. A named semaphore shared under a fixed GUID is polled
 * to count running instances, and Shown waits until that count drops to zero. The list of files to
 * move is updater.xml itself plus each section name read from it. Moves that fail are retried,
 * then logged in a text box that is shown on the first error. When every move succeeds, K2config
 * is started and the form closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Evrivik.Classes;

namespace Evrivik.K2config.Updater
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Initial and maximum count of the semaphore, so each holder lowers it by one from this
        /// value.
        /// </summary>
        private const int MaxInstanceCount = 100000;

        private static readonly Guid K2configGuid = new Guid("{6d906a9d-2c85-4ca1-84c9-7ecbf8c09fa1}");
        private const string UpdaterFileName = "updater.xml";

        /// <summary>
        /// Set to null by ReleaseSemaphore, which also tells the wait loop in MainForm_Shown to
        /// stop.
        /// </summary>
        private Semaphore semaphore;

        private List<string> Files;

        public MainForm()
        {
            semaphore = new Semaphore(MaxInstanceCount, MaxInstanceCount, K2configGuid.ToString());
            Files = new List<string>();
            InitializeComponent();
            // The progress text box stays hidden and the form stays shorter until the first error.
            this.Height -= this.textboxProgress.Height - 8;
            this.textboxProgress.Visible = false;
        }


        int K2configInstanceCount
        {
            get
            {
                if (semaphore != null)
                {
                    bool ok = false;
                    // A non-blocking wait only briefly takes a slot so that Release can report how
                    // many slots were free. If no slot is free it returns -1, which also ends the
                    // wait loop.
                    bool acquired = ok = semaphore.WaitOne(TimeSpan.Zero);          // non-blocking call
                    try
                    {
                        if (acquired)
                        {
                            int prev = semaphore.Release();
                            ok = false;
                            // Release returns the count before releasing, which already excludes
                            // our own slot. With no other holders: 100000 - 99999 - 1 = 0; with
                            // one: 100000 - 99998 - 1 = 1.
                            return MaxInstanceCount - prev - 1;// make sure our instance counted
                        }
                        else return -1;
                    }
                    finally
                    {
                        // Gives the slot back only when the Release in the try block did not
                        // complete.
                        if (ok) semaphore.Release();
                    }
                }
                else return -1;
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.labelInfo.Text = "Close K2config to begin updates installation...";

            // wait K2config finished
            while (!this.Disposing && K2configInstanceCount > 0)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            // The semaphore is null here only if the form was closed while waiting, so nothing is
            // installed.
            if (this.semaphore == null) return; // exiting

            Files.Add(UpdaterFileName);

            string mapFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string updateFolder = Path.Combine(mapFolder, "updater");

            Settings updater = new Settings();
            // LoadFrom returns quietly on an I/O error such as a missing file, leaving no
            // sections. Then only updater.xml is tried, and it is skipped if absent.
            updater.LoadFrom(Path.Combine(updateFolder, UpdaterFileName));
            foreach (string section in updater.ReadSections())
                Files.Add(section);



            this.labelInfo.Text = "Updating files...";
            this.labelInfo.Refresh();

            progressBar.Minimum = 0;
            // Every listed file advances the bar by one, including skipped ones, so it ends full.
            progressBar.Maximum = this.Files.Count;
            progressBar.Step = 1;

            bool allSuccess = true;
            
            foreach(string file in this.Files)
            {
                string srcFilename = Path.Combine(updateFolder, file).Replace('/', '\\');
                string filename = Path.Combine(mapFolder, file).Replace('/', '\\');
                string dirname = Path.GetDirectoryName(filename);
                // Entries whose resolved path leaves either root, such as "../x", are skipped
                // without any message.
                if (IsInsideFolder(srcFilename, updateFolder) && IsInsideFolder(filename, mapFolder) && File.Exists(srcFilename))
                {
                    // Up to five attempts, with 5 seconds between them, for targets that are still
                    // locked.
                    int retry = 5;
                    while (retry > 0)
                    {
                        try
                        {
                            if (!Directory.Exists(dirname))
                                Directory.CreateDirectory(dirname);
                            else
                                File.Delete(filename);
                            File.Move(srcFilename, filename);
                            retry = 0;
                        }
                        catch (Exception exc)
                        {
                            if (--retry > 0)
                            {
                                Thread.Sleep(5000);
                            }
                            else
                            {
                                if (!textboxProgress.Visible)
                                {
                                    textboxProgress.Visible = true;
                                    Height += textboxProgress.Height + 8;
                                }

                                textboxProgress.AppendText("Error processing file "+filename + Environment.NewLine);
                                textboxProgress.AppendText(exc.Message + Environment.NewLine);
                                allSuccess = false;
                            }
                        }
                    }

                }
                progressBar.PerformStep();
            }

            this.labelInfo.Text = "Update done.";
            this.buttonStart.Enabled = allSuccess;
            this.buttonClose.Enabled = true;
            if (allSuccess) StartK2config();
        }

        void StartK2config()
        {
            // Closes the updater's semaphore handle before launching, so the new process is not
            // counted against it.
            ReleaseSemaphore();
            string prog = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "K2config.exe");
            try
            {
                Process.Start(prog);
            }
            catch
            {
                MessageBox.Show(this, "Cannot start " + prog, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            // The form closes whether or not the launch succeeded.
            this.Close();
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // The trailing separator stops a prefix match across siblings: "C:\app\" does not
            // match "C:\app2\x", while "C:\app" would.
            string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private void ReleaseSemaphore()
        {
            if (this.semaphore != null)
            {
                try { semaphore.Close(); }
                catch { }
                this.semaphore = null;
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ReleaseSemaphore();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            StartK2config();
        }
    }
}
