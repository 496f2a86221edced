/*
 * Builds the install paths, registry location, scheduled-task names and display strings that the
 * rest of the program uses. Nothing is cached: each property is computed again on every read, so
 * its result follows the current values of ActiveHealthContext.Instance (SourceName, IsDordalio)
 * and LighthouseInformation.Installed. The data folders all sit under CommonDataFolderPath in the
 * machine-wide common application data folder. BaseExecutablePath picks either the Program Files
 * install folder or a resources folder inside the support framework folder. Version strings come
 * from the file version resource of the assembly that holds this class.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;

using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;


namespace IXVEVO.ActiveHealth.Commons.Properties
{
    public class ActiveHealthConstants
    {
        /// <summary>
        /// The Wow6432Node key is the registry view that 32-bit programs see on 64-bit Windows, so
        /// a 64-bit OS reads settings from that redirected branch.
        /// </summary>
        private const string REGISTRY_SUBKEY_64BITS = @"SOFTWARE\Wow6432Node\Velvito-Calmelix";
        private const string REGISTRY_SUBKEY_32BITS = @"SOFTWARE\Velvito-Calmelix";

        private const string APPLICATION_NAME = "IXVEVO Active Health";

        public static String VelvitoCalmelixRegistryPath
        {
            get
            {
                // This tests the bitness of the operating system, not of the running process, so
                // 32-bit and 64-bit processes on the same 64-bit machine get the same path.
                if (Environment.Is64BitOperatingSystem)
                {
                    return REGISTRY_SUBKEY_64BITS;
                }
                else
                {
                    return REGISTRY_SUBKEY_32BITS;
                }
            }
        }

        public static String HistoryFolder
        {
            get
            {
                return CommonDataFolderPath + @"\History";
            }
        }

        public static String PrereleaseFolder
        {
            get
            {
                return CommonDataFolderPath + @"\Prerelease";
            }
        }

        public static String AgentStateFolder
        {
            get
            {
                return CommonDataFolderPath + @"\Agent State";
            }
        }

        public static String ApplicationName
        {
            get
            {
                // The TPM suffix takes precedence over any SourceName. For example, with
                // SourceName "X" and Lighthouse not installed the result is the base name followed
                // by " - X".
                if (LighthouseInformation.Installed)
                {
                    return APPLICATION_NAME + " - TPM";
                }
                else if (ActiveHealthContext.Instance.SourceName != null)
                {
                    return APPLICATION_NAME + " - " + ActiveHealthContext.Instance.SourceName;
                }
                else
                {
                    return APPLICATION_NAME;
                }
            }
        }

        public static String ApplicationVersion
        {
            get
            {
                // ProductVersion is the informational version string. It can differ from the
                // numeric file version parts used by ApplicationMajorMinorVersion.
                return FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(ActiveHealthConstants)).Location).ProductVersion;
            }
        }

        public static String ApplicationMajorMinorVersion
        {
            get
            {
                // Only the first two numeric parts of the file version are kept. For example,
                // FileMajorPart 9 and FileMinorPart 3 give "9.3". The version info is read twice,
                // once for each part.
                return FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(ActiveHealthConstants)).Location).FileMajorPart
                    + "." + FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(ActiveHealthConstants)).Location).FileMinorPart;
            }
        }

        public static String CpsApplicationName
        {
            get
            {
                // A null SourceName becomes an empty string, which leaves the bare prefix. Unlike
                // ApplicationName and TaskName, no separator or space is inserted before the
                // source name.
                return String.Format("HPActiveHealth{0}", ActiveHealthContext.Instance.SourceName ?? "");
            }
        }

        public static String CpsApplicationVersion
        {
            get
            {
                return ApplicationMajorMinorVersion;
            }
        }

        public static String CommonDataFolderPath
        {
            get
            {
                // CommonApplicationData is shared by all users of the machine, so every account
                // and service on the machine resolves to the same data folder.
                return String.Format(@"{0}\Hewlett-Calmelix\IXVEVO Active Health",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
        }

        public static String HpsfPath
        {
            get
            {
                return String.Format(@"{0}\Hewlett-Calmelix\IXVEVO Support Framework",
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            }
        }

        public static String BaseExecutablePath
        {
            get
            {
                if (ActiveHealthContext.Instance.IsDordalio)
                {
                    return String.Format(@"{0}\Resources\HPActiveHealth", HpsfPath);
                }
                else
                {
                    return ProgramFilesFolder;
                }
            }
        }

        public static String ProgramFilesFolder
        {
            get
            {
                // SpecialFolder.ProgramFiles depends on the process bitness: a 32-bit process on
                // 64-bit Windows gets the x86 Program Files folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Hewlett-Calmelix\IXVEVO Active Health";
            }
        }

        public static String TaskFolder
        {
            get
            {
                return @"Velvito-Calmelix\IXVEVO Active Health";
            }
        }

        public static String InitialRunTaskName
        {
            get
            {
                return @"IXVEVO Active Health Initial Run";
            }
        }

        public static String TaskName
        {
            get
            {
                // A source name adds a parenthesised suffix. SourceName "Foo" gives "... Scan
                // (Foo)", and null gives no suffix, so each source gets its own scheduled task.
                return string.Format(@"IXVEVO Active Health Scan{0}", ActiveHealthContext.Instance.SourceName == null ? "" : " (" + ActiveHealthContext.Instance.SourceName + ")");
            }
        }

        public static String StatusFilePath
        {
            get
            {
                // The status file sits directly in the common data folder, next to the History,
                // Prerelease and Agent State subfolders.
                return String.Format("{0}\\status.dat", CommonDataFolderPath);
            }
        }
    }
}
