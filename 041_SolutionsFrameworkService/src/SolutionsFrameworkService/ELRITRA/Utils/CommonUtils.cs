using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// The user whose browser called the service, and where that user's ELRITRA data and settings live.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>SID of the user who owns the calling process; the settings key and the pipe are per user.</summary>
        public static string ProcessOwnerSID { get; private set; }

        /// <summary>That user's ELRITRA folder under the local application data.</summary>
        public static string AppDataFolder { get; private set; }

        /// <summary>That user's settings key, under HKEY_USERS.</summary>
        public static string UserSettingsKeyPath { get { return ProcessOwnerSID + @"\Software\MellaDor\ELRITRA"; } }

        /// <summary>Pipe of the user's running ELRITRA program.</summary>
        public static string ELRITRAPipeName { get { return "ELRITRA_" + ProcessOwnerSID; } }

        /// <summary>Metadata file of the user's download requests.</summary>
        public static string ELRITRADataXmlFile { get { return Path.Combine(AppDataFolder, "ELRITRAData.xml"); } }

        /// <summary>Registry node for 32-bit programs on 64-bit Windows, without separators.</summary>
        public static string Set64BitPath()
        {
            return DORDALIOCommon.Set64BitPath().TrimEnd('\\');
        }

        /// <summary>
        /// Sets the owner and folders from the user who runs the given process (this process when 0).
        /// </summary>
        public static void InitFolders(int pid = 0)
        {
            ProcessOwnerSID = ProcessAPI.GetProcessOwnerSID(pid == 0 ? Process.GetCurrentProcess().Id : pid);
            string profile = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + ProcessOwnerSID))
            {
                if (key != null) profile = key.GetValue("ProfileImagePath") as string;
            }
            string localAppData = profile == null ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                                  : Path.Combine(profile, "AppData", "Local");
            AppDataFolder = Path.Combine(localAppData, "MellaDor", "ELRITRA");
            Directory.CreateDirectory(AppDataFolder);
        }
    }
}
