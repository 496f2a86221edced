/*
 * Declares Win32 security and process structures and enums for P/Invoke; sequential layout keeps
 * fields in declared order, which must match the native definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Native callers expect nLength to hold the marshaled size of this structure.
        /// </summary>
        public UInt32 nLength;
        public IntPtr lpSecurityDescriptor;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public UInt32 dwProcessId;
        public UInt32 dwThreadId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_USER
    {
        public SID_AND_ATTRIBUTES User;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SID_AND_ATTRIBUTES
    {
        internal IntPtr Sid;
        internal System.Int32 Attributes;
    }

    internal enum SECURITY_IMPERSONATION_LEVEL : int
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    internal enum TOKEN_TYPE : int
    {
        /// <summary>
        /// The explicit 1 makes TokenImpersonation 2, while SECURITY_IMPERSONATION_LEVEL counts
        /// from 0.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation
    }

}
