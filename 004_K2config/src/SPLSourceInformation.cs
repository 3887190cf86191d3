using System.IO;
using System.Text;
using Evrivik.Classes;
using Evrivik.SPL.ASM;

namespace K2config
{
    /// <summary>
    /// An SPL source read from the device: its file there, its zipped source (the zip with main.spa
    /// that the SPL compiler makes) and the source unzipped into a local temporary folder, where it is
    /// edited and compiled.
    /// </summary>
    class SPLSourceInformation
    {
        private readonly SPLSourceList list;
        private readonly string remoteFilename;
        private readonly string localFilename;
        private BinaryBuffer source;

        public SPLSourceInformation(SPLSourceList list, string remoteFilename, BinaryBuffer source, string localTempDir)
        {
            this.list = list;
            this.remoteFilename = remoteFilename;
            this.localFilename = Path.Combine(localTempDir, Name);
            Directory.CreateDirectory(localTempDir);
            this.Source = source;
        }

        public SPLSourceList List
        {
            get { return this.list; }
        }

        /// <summary>The file's name in lower case: its key in the list.</summary>
        public string Name
        {
            get { return FileInfo.GetFileName(this.remoteFilename).ToLowerInvariant(); }
        }

        public string RemoteFilename
        {
            get { return this.remoteFilename; }
        }

        /// <summary>The unzipped source in the local temporary folder.</summary>
        public string LocalFilename
        {
            get { return this.localFilename; }
        }

        /// <summary>The zipped source as the device holds it; setting it unzips it into the local file again.</summary>
        public BinaryBuffer Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                Refresh();
            }
        }

        /// <summary>The source text, as the local file holds it.</summary>
        public string Text
        {
            get { return File.ReadAllText(this.localFilename, Encoding.Default); }
        }

        /// <summary>Unzips the source into the local file, in place of what was edited there.</summary>
        public void Refresh()
        {
            BinaryBuffer text = Evrivik.Utils.UnzipFile(this.source.ToArray(), Compiler.ZippedSourceFileName);
            File.WriteAllBytes(this.localFilename, text != null ? text.ToArray() : new byte[0]);
        }
    }
}
