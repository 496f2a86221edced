/*
 * Static Windows helpers that find machine and user paths, identify the logged-on user and the
 * process account, read INI values and look up the installed version of a diagnostics package. The
 * user lookups form a chain. GetLoggedOnUserFullName asks WMI for the console user name,
 * getLoggedOnUser trims that to the account name to build profile paths, and GetCurrentUserSID
 * turns the full name into a SID, which GetWindiagVersion uses to open that user's registry hive.
 * Several methods catch their own exceptions and return an empty string or the text "NULL" instead
 * of throwing, so callers must check for those values.
 */
using IXVEVO.SSF.Common;
using System.IO;
using System.Management;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace LordaRix
{
    class Common
    {
        /// <summary>
        /// Unicode import of the kernel32 INI reader, which writes the value into the supplied
        /// StringBuilder. Only ReadINISetting calls it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetPrivateProfileString(
            [MarshalAs(UnmanagedType.LPTStr)] string lpAppName,
            [MarshalAs(UnmanagedType.LPTStr)] string lpKeyName,
            [MarshalAs(UnmanagedType.LPTStr)] string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            [MarshalAs(UnmanagedType.LPTStr)] string lpFileName);
        /// <summary>
        /// Sets the 64 bit path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string Set64BitPath()
        {
            try
            {
                // The prefix ends in a backslash so callers can put it straight in front of the
                // next registry key segment. On a system judged 32-bit it is empty, so the same
                // concatenation still yields a valid path.
                return Common.Is64BitSystem ? @"Wow6432Node\" : ("");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Is System 64 BitSystem?
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                // Detects 64-bit by checking that a file exists in syswow64 on the system drive.
                // For example, a SystemDirectory of C:\Windows\system32 gives the root C:\, so the
                // check is for C:\Windows\syswow64\notepad.exe.
                return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
            }
        }

        /// <summary>
        /// Get the program data path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string ProgramDataPath()
        {
            // The machine-wide application data folder, for example C:\ProgramData, with no
            // trailing backslash; callers append paths that start with a backslash.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Get the windiag version.
        /// </summary>
        /// <param name="isUwp">if set to <c>true</c> [is UWP].</param>
        /// <returns>System.String.</returns>
        public static string GetWindiagVersion(bool isUwp)
        {
            string windiagVersion = string.Empty;
            // The UWP branch reads package registrations in the logged-on user's registry hive.
            // The other branch reads the product version of the file that the Start menu shortcut
            // points to. Both leave the result empty when nothing is found.
            if (isUwp)
            {
                string currentUserSID = GetCurrentUserSID();
                string schemaLocation = @"\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
                // OpenSubKey returns null when the key is absent, and the null check below then
                // leaves the version empty.
                using (RegistryKey packageAppKey = Registry.Users.OpenSubKey(currentUserSID + schemaLocation))
                if (packageAppKey != null)
                {
                    foreach (string subKey in packageAppKey.GetSubKeyNames())
                    {
                        if (subKey.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                        {
                            string packageRelativeId = subKey.Substring(subKey.IndexOf("_") + 1);
                            windiagVersion = packageRelativeId.Substring(0, packageRelativeId.IndexOf("_"));
                            break;
                        }
                    }
                }
            }
            else
            {
                string shortCutPath = ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
                if (File.Exists(shortCutPath))
                {
                    // This method catches nothing, so any exception from resolving the shortcut
                    // target or reading its version info reaches the caller.
                    windiagVersion = FileVersionInfo.GetVersionInfo(GetShortcutTarget(shortCutPath)).ProductVersion;
                }
            }
            return windiagVersion;
        }

        /// <summary>
        /// Reads the binary shell-link format directly. The header flags show whether an item-ID
        /// list must be skipped, and the link-info block then gives the offset of the local base
        /// path, which is read as text. Any error, including a file whose extension is not .lnk, is
        /// logged when debugging is on and turns into an empty string.
        /// </summary>
        public static string GetShortcutTarget(string file)
        {
            try
            {
                // The extension check ignores case because the extension is lowered before the
                // comparison.
                if (Path.GetExtension(file).ToLower() != ".lnk")
                {
                    throw new Exception("Supplied file must be a .LNK file");
                }

                System.IO.FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);
                using (System.IO.BinaryReader fileReader = new BinaryReader(fileStream))
                {
                    fileStream.Seek(0x14, SeekOrigin.Begin);     // Seek to flags
                    uint flags = fileReader.ReadUInt32();       // Read flags
                    // Bit 0 of the header flags means an item-ID list follows the 0x4C-byte
                    // header. Its UInt16 length prefix is read, and the list is then skipped so
                    // the stream lands on the link-info block.
                    if ((flags & 1) == 1)
                    {
                        // Bit 1 set means we have to
                        // skip the shell item ID list
                        fileStream.Seek(0x4c, SeekOrigin.Begin); // Seek to the end of the header
                        uint offset = fileReader.ReadUInt16();   // Read the length of the Shell item ID list
                        fileStream.Seek(offset, SeekOrigin.Current); // Seek past it (to the file locator info)
                    }

                    // The stream now sits at the start of the link-info block, and every offset
                    // read from that block is relative to this position.
                    long fileInfoStartsAt = fileStream.Position; // Store the offset where the file info
                                                                 // structure begins
                    uint totalStructLength = fileReader.ReadUInt32(); // read the length of the whole struct
                    // Skips the three 4-byte fields that lie between the block size and the local
                    // base path offset.
                    fileStream.Seek(0xc, SeekOrigin.Current); // seek to offset to base pathname
                    uint fileOffset = fileReader.ReadUInt32(); // read offset to base pathname
                                                               // the offset is from the beginning of the file info struct (fileInfoStartsAt)
                    fileStream.Seek((fileInfoStartsAt + fileOffset), SeekOrigin.Begin); // Seek to beginning of
                                                                                        // base pathname (target)
                    long pathLength = (totalStructLength + fileInfoStartsAt) - fileStream.Position - 2; // read
                                                                                                        // the base
                                                                                                        // pathname.
                                                                                                        // I don't
                                                                                                        // need the
                                                                                                        // 2
                                                                                                        // terminating
                                                                                                        // nulls.
                    char[] linkTarget = fileReader.ReadChars((int)pathLength); // should be unicode safe
                    var link = new string(linkTarget);

                    // When the decoded text holds a double NUL, the code cuts out the span from
                    // that point through the first NUL after the next pair of backslashes. It then
                    // joins the text before and after that span; without a double NUL the whole
                    // string is returned.
                    int begin = link.IndexOf("\0\0");
                    if (begin > -1)
                    {
                        int end = link.IndexOf("\\\\", begin + 2) + 2;
                        end = link.IndexOf('\0', end) + 1;

                        string firstPart = link.Substring(0, begin);
                        string secondPart = link.Substring(end);

                        return firstPart + secondPart;
                    }
                    else
                    {
                        return link;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetShortcutTarget:{ex.Message}", DebugLog.IndentType.None);
                }

                return "";
            }

        }

        public static string LocalAPPDataPath()
        {
            // Builds the path from the system drive root and the trimmed user name, not from the
            // profile list. If no user is found this becomes, for example,
            // C:\Users\NULL\AppData\Local.
            return Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Local"; ;
        }

        /// <summary>
        /// Get the logged on user's app data path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetLoggedOnUserAppDataPath()
        {
            return Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Roaming"; ;
        }

        /// <summary>
        /// Get the logged on user.
        /// </summary>
        /// <returns>System.String.</returns>
        private static string getLoggedOnUser()
        {
            string userFullName = GetLoggedOnUserFullName();
            return !string.IsNullOrEmpty(userFullName) ? userFullName.Substring(userFullName.LastIndexOf('\\') + 1) : "NULL";
        }

        /// <summary>
        /// Get the logged on user's full name.
        /// </summary>
        /// <returns>return user full name or NULL</returns>
        private static string GetLoggedOnUserFullName()
        {
            try
            {
                string username = "";

                using (ManagementObjectSearcher searcher = new
                ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_ComputerSystem")))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    // If the query returns several instances the last one wins, and if it returns
                    // none the result is an empty string. A null UserName makes ToString throw,
                    // and the catch below then returns NULL.
                    foreach (ManagementObject queryObj in results)
                    {
                        using (queryObj)
                        {
                            username = queryObj["UserName"].ToString();
                        }
                    }
                }
                return username;
            }
            catch
            {
                return "NULL";
            }
        }

        /// <summary>
        /// Get current user SID
        /// </summary>
        /// <returns>return current logged on user SID</returns>
        public static string GetCurrentUserSID()
        {
            try
            {
                string loggedOnuser = GetLoggedOnUserFullName();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Common - GetCurrentUserSID() - Logged on user name: {loggedOnuser}", DebugLog.IndentType.None);
                }

                // Translating an account name such as NULL or an unknown user throws. The catch
                // below then makes the method return an empty string.
                string sid = ((System.Security.Principal.SecurityIdentifier)new NTAccount(loggedOnuser).Translate(typeof(SecurityIdentifier))).ToString();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Common - GetCurrentUserSID() - Logged on user sid: {sid}", DebugLog.IndentType.None);
                }

                return sid;
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this failure goes to the console rather than to
                // DebugLog.
                Console.WriteLine($"Common - GetCurrentUserSID() - Exception - {ex.Message}");
            }

            return "";
        }

        public static bool IsRunningAsSYSTEMAccount()
        {
            bool isSystem = false;

            try
            {
                using (System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                {
                    // True only when the current Windows identity is LocalSystem. The default of
                    // false is kept when getting the identity throws.
                    isSystem = identity.IsSystem;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Common - IsRunningAsSYSTEMAccount() - Exception: {ex.Message}", DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Common - IsRunningAsSYSTEMAccount() - isSystem: {isSystem}", DebugLog.IndentType.None);
            }

            return isSystem;
        }

        internal static string ReadINISetting(string iniFilePath, string section, string key)
        {
            // The capacity matches the 255 passed as nSize. A missing file, section or key yields
            // the default empty string, and longer values are cut to fit the buffer.
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", sb, 255, iniFilePath);
            return sb.ToString();
        }
    }
}
