/*
 * Holds the details of one dropped file: a flag, a file name and a BinaryBuffer, all set and read
 * through plain properties with no checks.
 */
using System;
using System.Windows.Forms;

namespace Evrivik.Classes
{
    public class FileDropInfo
    {
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        public string FileName
        {
            get { return filename; }
            set { filename = value; }
        }

        public BinaryBuffer Buffer
        {
            get { return buffer; }
            set { buffer = value; }
        }

        private bool isLocal;

        private string filename;

        private BinaryBuffer buffer;
    }

}
