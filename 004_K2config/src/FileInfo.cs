using Evrivik.Devices;

namespace K2config
{
    /// <summary>A file of the device's file system, named by its path on the device ("0:/spl/main.spa").</summary>
    public static class FileInfo
    {
        /// <summary>The file's name: the path after its last directory separator.</summary>
        public static string GetFileName(string path)
        {
            return path.Substring(path.LastIndexOf(Eldarix.DirectorySeparator) + 1);
        }
    }
}
