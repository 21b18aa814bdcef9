using System;
using System.Runtime.InteropServices;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Win32 calls that TakeScreenshot uses to read the screen's physical resolution.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateDCA(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
    }
}
