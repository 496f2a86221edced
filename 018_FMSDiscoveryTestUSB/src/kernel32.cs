/*
 * Declares the kernel32 imports and constants HPSetupDiDetection uses to open a device path
 * read-only, close the handle, and recognise a failed open by comparing against
 * INVALID_HANDLE_VALUE.
 */
using System;
using System.Runtime.InteropServices;
namespace FMSDiscoveryTest.USB
{
    /// <summary>
    /// Windows Api
    /// </summary>
    /// 
    internal static class Kernel32
    {
        //Constants
        public const int FILE_SHARE_READ = 0x00000001;
        public const int FILE_SHARE_WRITE = 0x00000002;
        /// <summary>
        /// Passed by HPSetupDiDetection when opening a printer interface, which asks for read
        /// access only.
        /// </summary>
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Makes CreateFile fail instead of creating anything when the path does not exist, so a
        /// vanished device simply returns the invalid handle.
        /// </summary>
        public const int OPEN_EXISTING = 3;

        //Accessor
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);


        /// <summary>
        /// 创建或打开某个文件或其它文件、设备、应用程序或是I/O设备，并返回句柄
        /// </summary>
        /// <param name="lpFileName"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <param name="dwShareMode"></param>
        /// <param name="lpSecurityAttributes"></param>
        /// <param name="dwCreationDisposition"></param>
        /// <param name="dwFlagsAndAttributes"></param>
        /// <param name="hTemplateFile"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(
            string lpFileName, uint dwDesiredAccess,
            int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition,
            int dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// 该函数关闭一个打开的对象句柄
        /// </summary>
        /// <param name="hHandle"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hHandle);

        /// <summary>
        /// Returns the language identifier of the current user's UI language.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern UInt16 GetUserDefaultUILanguage();

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();
    }
}
