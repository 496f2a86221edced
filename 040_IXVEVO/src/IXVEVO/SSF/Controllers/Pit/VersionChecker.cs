using System;
using Microsoft.Win32;

namespace IXVEVO.SSF.Controllers.Pit
{
    /// <summary>
    /// Reads the version of installed software from the Uninstall registry store.
    /// </summary>
    public static class VersionChecker
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The DisplayVersion of the entry whose key name or UpgradeCode value is the given code
        /// (braces and case aside); an empty string when none is installed.
        /// </summary>
        public static string GetInstallerVersion(string upgradeCode)
        {
            if (string.IsNullOrEmpty(upgradeCode))
                return "";
            string code = upgradeCode.Trim('{', '}');
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                    return "";
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name))
                    {
                        string entryCode = (entry.GetValue("UpgradeCode") as string ?? name).Trim('{', '}');
                        if (entryCode.Equals(code, StringComparison.OrdinalIgnoreCase))
                            return entry.GetValue("DisplayVersion") as string ?? "";
                    }
                }
            }
            return "";
        }
    }
}
