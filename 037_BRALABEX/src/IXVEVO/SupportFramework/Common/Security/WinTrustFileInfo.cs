using System;
using System.Runtime.InteropServices;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// The WINTRUST_FILE_INFO structure that WinVerifyTrust reads: the path of the file to check.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo
    {
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustFileInfo));
        private IntPtr pszFilePath;
        private IntPtr hFile = IntPtr.Zero;
        private IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }
}
