using System;
using System.Runtime.InteropServices;

namespace Evrivik
{
    /// <summary>The Windows calls the code makes; elsewhere (Mono on Linux) they do nothing.</summary>
    public static class WinApi
    {
        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        private static extern bool NativeLockWindowUpdate(IntPtr hWndLock);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeLoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool NativeFreeLibrary(IntPtr module);

        /// <summary>Stops (or, with IntPtr.Zero, resumes) drawing a window while it is rebuilt.</summary>
        public static bool LockWindowUpdate(IntPtr hWndLock)
        {
            return IsWindows && NativeLockWindowUpdate(hWndLock);
        }

        /// <summary>Loads a native library; IntPtr.Zero where it is not there.</summary>
        public static IntPtr LoadLibrary(string fileName)
        {
            return IsWindows ? NativeLoadLibrary(fileName) : IntPtr.Zero;
        }

        public static bool FreeLibrary(IntPtr module)
        {
            return IsWindows && NativeFreeLibrary(module);
        }
    }
}
