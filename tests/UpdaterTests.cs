/*
 * Tests the updater by building a temporary folder with a staged update, running Updater.exe there
 * under mono, then checking which files were installed and whether a generated K2config.exe was
 * started. Stage fills the shared dir field, and Dispose later waits on and deletes that folder.
 * Dispose does nothing to the folder while dir is still null. A second test reads a non-public
 * instance count on MainForm through reflection while it takes and releases a named semaphore
 * slot.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Evrivik.K2config.Updater;
using Xunit;

namespace Evrivik.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Set by Stage; stays null when a test never stages a folder.
        /// </summary>
        string dir;

        /// <summary>
        /// The loop waits at most 100 × 100 ms, about 10 s, for the mark, and only while
        /// K2config.exe exists. The short pause after it comes before the recursive delete.
        /// </summary>
        public void Dispose()
        {
            // The started K2config may still be writing its mark: wait for it before deleting.
            for (int i = 0; i < 100 && dir != null && File.Exists(Path.Combine(dir, "K2config.exe")) && !File.Exists(Path.Combine(dir, "started.txt")); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            if (dir != null) Directory.Delete(dir, true);
        }

        /// <summary>Copies Updater.exe with its libraries and a K2config.exe into a new folder and stages an update in updater/.</summary>
        string Stage()
        {
            dir = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
            string outDir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "updater", "sub"));
            // Updater.exe, its config and every .dll are copied from the test's own base
            // directory, so the updater can run from dir.
            foreach (string f in Directory.GetFiles(outDir))
                if (f.EndsWith(".dll") || f.EndsWith("Updater.exe") || f.EndsWith("Updater.exe.config"))
                    File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(dir, "updater", "a.txt"), "new a");
            File.WriteAllText(Path.Combine(dir, "updater", "sub", "b.txt"), "new b");
            File.WriteAllText(Path.Combine(dir, "updater", "x.txt"), "outside");
            // Each Size equals its staged text length: "new a" and "new b" are 5 characters and
            // "outside" is 7. The ..\x.txt entry points one level above dir.
            File.WriteAllText(Path.Combine(dir, "updater", "updater.xml"),
                "<settings><section name=\"a.txt\"><param name=\"Size\">5</param></section>" +
                "<section name=\"sub\\b.txt\"><param name=\"Size\">5</param></section>" +
                "<section name=\"..\\x.txt\"><param name=\"Size\">7</param></section></settings>");
            // A managed K2config.exe that only leaves a mark beside itself.
            CompilerResults r = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "K2config.exe") },
                "class P { static void Main() { System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"started.txt\"), \"started\"); } }");
            Assert.False(r.Errors.HasErrors);
            return dir;
        }

        static void RunUpdater(string dir)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "Updater.exe") { WorkingDirectory = dir, UseShellExecute = false };
            // MONO_IOMAP=all lets mono resolve backslash paths from updater.xml, such as
            // sub\b.txt, on a file system that uses slashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Allows up to 60 s; a timeout fails the test.
            using (Process p = Process.Start(psi))
                Assert.True(p.WaitForExit(60000), "Updater did not finish");
        }

        [Fact]
        public void InstallsStagedFilesSkipsEscapingEntryAndStartsK2config()
        {
            string dir = Stage();
            RunUpdater(dir);
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "updater.xml")));
            // Fails only if a file x.txt containing "outside" sits beside dir, which would mean
            // the escaping entry was installed outside the folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dir), "x.txt")) &&
                File.ReadAllText(Path.Combine(Path.GetDirectoryName(dir), "x.txt")) == "outside");
            // The escaping entry's source stays in the staging folder.
            Assert.True(File.Exists(Path.Combine(dir, "updater", "x.txt")));
            string mark = Path.Combine(dir, "started.txt");
            // K2config.exe runs as its own process and may write its mark after the updater exits,
            // so this polls for about 10 s.
            for (int i = 0; i < 100 && !File.Exists(mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void CountsRunningK2configInstances()
        {
            PropertyInfo count = typeof(MainForm).GetProperty("K2configInstanceCount", BindingFlags.Instance | BindingFlags.NonPublic);
            using (MainForm form = new MainForm())
            using (Semaphore k2config = new Semaphore(100000, 100000, "6d906a9d-2c85-4ca1-84c9-7ecbf8c09fa1"))
            {
                Assert.Equal(0, count.GetValue(form));
                // Taking one of the 100000 free slots leaves 99999, and the property must then
                // read 1. Release brings it back to 0.
                k2config.WaitOne();
                Assert.Equal(1, count.GetValue(form));
                k2config.Release();
                Assert.Equal(0, count.GetValue(form));
            }
        }
    }
}
