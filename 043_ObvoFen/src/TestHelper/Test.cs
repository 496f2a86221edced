using System;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;

namespace ObvoFen.TestHelper.Testing
{
    /// <summary>
    /// The testers' switches, in the framework's test key (DORDALIOTest): ObvoFenTest = 1 turns
    /// them on; ForcePrinterOffline = 1, ForcePrinterDriverResult and ForceWindowsUpdateResult
    /// (a status's name) then stand for what the checks would find.
    /// </summary>
    internal static class Test
    {
        private static object Value(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + @"MellaDor\DORDALIOTest"))
                return key?.GetValue(name);
        }

        private static T? Status<T>(string name) where T : struct
        {
            return Enum.TryParse(Value(name)?.ToString(), out T status) ? status : (T?)null;
        }

        internal static bool TestEnabled => Value("ObvoFenTest")?.ToString() == "1";
        internal static bool ForcePrinterStatusToBeOffline => Value("ForcePrinterOffline")?.ToString() == "1";
        internal static EPrinterDriverStatus? ForcePrinterDriverResult => Status<EPrinterDriverStatus>("ForcePrinterDriverResult");
        internal static EWindowsUpdateStatus? ForceWindowsUpdateResult => Status<EWindowsUpdateStatus>("ForceWindowsUpdateResult");
    }
}
