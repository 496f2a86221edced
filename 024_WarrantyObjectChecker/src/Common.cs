/*
 * Static helpers for platform detection, paths and date parsing. Is64BitSystem and Is64BitProcess
 * feed ProgramFilesPath, which yields the 32-bit Program Files folder on either kind of Windows,
 * and DORDALIOPath builds on that path. GetDateFromOSString turns compact year-month-day text into
 * a DateTime and returns MinValue on failure.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.IO;
using Microsoft.Win32;

namespace WarrantyObjectChecker
{
    class Common
    {
        static public bool Is64BitSystem
        {
            get
            {
                bool retVal = File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
                return retVal;
            }
        }

        static public bool Is64BitProcess
        {
            get
            {
                bool retVal = false;
                if (IntPtr.Size == 8)
                {
                    retVal = true;
                }
                else if (IntPtr.Size == 4)
                {
                    retVal = false;
                }
                return retVal;
            }
        }

        //
        // "C:\Program Files" or "C:\Program Files (x86)"
        //
        static public String ProgramFilesPath
        {
            get
            {
                string progamFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                string retVal = string.Empty;
                if (Is64BitSystem)
                {
                    if (progamFilesPath.EndsWith("(x86)"))
                    {
                        retVal = progamFilesPath;
                    }
                    else
                    {
                        // A 64-bit process gets the native folder, e.g. C:\Program Files, so "
                        // (x86)" is appended. A 32-bit process on a 64-bit system already receives
                        // the (x86) folder and takes the branch above.
                        retVal = progamFilesPath + (Is64BitProcess ? " (x86)" : "");
                    }
                }
                else
                {
                    // On 32 bit system Environment.GetFolderPath always return correct path
                    retVal = progamFilesPath;
                }
                return retVal;
            }
        }

        static public string DORDALIOPath
        {
            get
            {
                return ProgramFilesPath + @"\HP\HP Support Framework\";
            }
        }

        static public DateTime GetDateFromOSString(string dateStr)
        {
            DateTime retVal = DateTime.MinValue;
            try
            {
                // The string is split at fixed offsets into four year digits, two month digits and
                // the remainder as the day, so eight digits are expected. Null, short, non-numeric
                // or out-of-range input is caught, logged when debugging, and returns MinValue.
                int y = Convert.ToInt32(dateStr.Substring(0, 4));
                int m = Convert.ToInt32(dateStr.Substring(4, 2));
                int d = Convert.ToInt32(dateStr.Substring(6));
                retVal = new DateTime(y, m, d);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetDateFromESString converting datetime for " + dateStr + " : " + ex.Message);
                }
            }
            return retVal;
        }
    }
}
