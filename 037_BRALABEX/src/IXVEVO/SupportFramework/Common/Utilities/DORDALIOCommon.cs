/*
 * Works out, from the folder the entry assembly runs in, which installation layout the program
 * belongs to, and exposes related paths and bitness checks. The static constructor and the two
 * flag getters take the parent of the entry assembly's directory, store it in ParentPath, and set
 * a flag when that path contains one of two fixed folder fragments. IsDORDALIO8 is true when
 * neither flag is set. Each getter reassigns ParentPath, so a value set through its public setter
 * is replaced on the next read.
 */
using System;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class DORDALIOCommon
    {
        static DORDALIOCommon()
        {
            m_IsDORDALIO9OrHigher = false;
            m_IsHPx = false;
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Example: an entry assembly in "C:\A\B\bin" gives path "C:\A\B\bin" and ParentPath
            // "C:\A\B".
            ParentPath = Directory.GetParent(path).FullName;
            try
            {
                // IndexOf > 0 requires the fragment to appear after the first character; the HPX
                // test runs first, so a path containing both fragments sets only m_IsHPx.
                if (ParentPath.IndexOf("\\IXVEVO\\HPX") > 0)
                {
                    m_IsHPx = true;
                }
                else if (ParentPath.IndexOf("\\IXVEVO\\IXVEVO Support Framework") > 0)
                {
                    m_IsDORDALIO9OrHigher = true;
                }
            }
            catch (Exception)
            { }
        }

        public static bool IsDORDALIO9OrHigher
        {
            get
            {
                string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                ParentPath = Directory.GetParent(path).FullName;
                // The getter only ever sets the flag to true, so once true it stays true unless
                // the setter clears it.
                if (ParentPath.IndexOf("\\IXVEVO\\IXVEVO Support Framework") > 0)
                {
                    m_IsDORDALIO9OrHigher = true;
                }
                return m_IsDORDALIO9OrHigher;
            }
            set { m_IsDORDALIO9OrHigher = value; }
        }

        public static bool IsHPx
        {
            get
            {
                string path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                ParentPath = Directory.GetParent(path).FullName;
                if (ParentPath.IndexOf("\\IXVEVO\\HPX") > 0)
                {
                    m_IsHPx = true;
                }
                return m_IsHPx;
            }
        }

        /// <summary>The program runs under the framework 8 (from neither the framework 9's nor HPX's folder).</summary>
        public static bool IsDORDALIO8
        {
            // Reads both getters, so it also refreshes ParentPath and both flags.
            get { return !IsDORDALIO9OrHigher && !IsHPx; }
        }

        public static string Set64BitPath()
        {
            // Returns the registry subkey prefix used for 32-bit views on 64-bit Windows, or an
            // empty string otherwise.
            return Is64BitSystem ? @"Wow6432Node\" : string.Empty;
        }

        /// <summary>
        /// One of the better ways to check whether the OS is 64-bit through code
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                // Example: SystemDirectory "C:\Windows\system32" plus the separator gives root
                // "C:\", so the file tested is "C:\Windows\syswow64\notepad.exe".
                return File.Exists(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar) + @"Windows\syswow64\notepad.exe");
            }
        }

        public static string ParentPath { get; set; }

        private static bool m_IsDORDALIO9OrHigher;
        private static bool m_IsHPx;
        public static bool Is64BitProcess
        {
            get
            {
                // Only an 8-byte pointer size counts as 64-bit; every other size returns false.
                bool is64bit = false;
                if (IntPtr.Size == 8)
                {
                    is64bit = true;
                }
                else if (IntPtr.Size == 4)
                {
                }
                return is64bit;
            }
        }

        /// <summary>
        /// Built from ParentPath at each read, so it follows any reassignment by the flag getters.
        /// </summary>
        public static string HPSFViewerPath { get => Path.Combine(ParentPath, "HPSFViewer.exe"); }
    }
}
