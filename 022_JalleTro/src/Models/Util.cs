/*
 * Holds registry paths that the code opens under the local machine hive, along with settings read
 * on demand. These are a machine UUID taken from the registry with a WMI fallback, a test-key
 * switch for printer low-ink simulation, and a script URL that a test-key value can override. None
 * of the getters cache their result, so every read repeats the registry or WMI lookup.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace JalleTro.Models
{
    internal static class RegPaths
    {
        internal static string Local_TestKey => @"Software\Velvito-Calmelix\DORDALIOTest";
        internal static string Local_PrinterLowInk => @"Software\HP\HPActiveSupport\Resources\JalleTro\";
        internal static string Local_HPActiveSupport => @"Software\HP\HPActiveSupport";
        /// <summary>
        /// Local_Warranty and Local_HPSF are built from Local_HPActiveSupport, so changing that
        /// path moves all three.
        /// </summary>
        internal static string Local_Warranty => Local_HPActiveSupport + @"\HPSF\Warranty";
        internal static string Local_HPSF => Local_HPActiveSupport + @"\HPSF";
    }


    internal static class LocalConstants
    {
        public static int MastiffTimeOut => 60;

        /// <summary>
        /// The UUID value under the System Properties key wins. Only when it is missing or empty is
        /// WMI's Win32_ComputerSystemProduct queried, and the loop keeps the UUID of the last
        /// instance. Failures leave the empty string, and a WMI instance without a UUID yields
        /// null.
        /// </summary>
        public static string UUID
        {
            get
            {
                var sUUID = "";
                try
                {
                    var sKeyPath = "Software\\HP\\System Properties";
                    using (var keyHPSysInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKeyPath))
                        if (keyHPSysInfo != null) sUUID = keyHPSysInfo.GetValue("UUID", "").ToString();
                }
                catch
                {
                    // ignored
                }

                if (string.IsNullOrEmpty(sUUID))
                    try
                    {
                        // wmiCall returns null on failure. Iterating null throws, and the catch
                        // below turns that into the empty result.
                        using (var moc = wmiCall("cimv2", "Select * from Win32_ComputerSystemProduct"))
                        foreach (var o in moc)
                        {
                            var mo = (ManagementObject) o;
                            sUUID = mo["UUID"]?.ToString();
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                return sUUID;
            }
        } // UUID

        /// <summary>
        /// Runs the query against the local root namespace named by nSpace. The searcher is
        /// disposed right after Get, and the returned collection is disposed by the caller's using
        /// block.
        /// </summary>
        private static ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope msScope = new ManagementScope(@"\\localhost\root\" + nSpace);
                ObjectQuery oQuery = new ObjectQuery(query);
                using (ManagementObjectSearcher mosSearch = new ManagementObjectSearcher(msScope, oQuery))
                {
                    ManagementObjectCollection moReturn = mosSearch.Get();
                    return moReturn;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Check the registry key to determine whether to simulate the printer ink lowing.
        /// Registry Key: Computer\HKEY_LOCAL_MACHINE\SOFTWARE\Velvito-Calmelix\DORDALIOTest\PrinterLowInkSimulation 
        /// </summary>
        public static bool PrinterLowInkSimulation
        {
            get
            {
                // A missing key or value gives false. Convert.ToBoolean accepts true or false in
                // any case, and any other text throws, which also yields false.
                var sim = false;
                try
                {
                    using (var dordalioTestKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey))
                    {
                        if (dordalioTestKey != null)
                        {
                            var testMode = dordalioTestKey.GetValue("PrinterLowInkSimulation", "false").ToString();
                            if (!string.IsNullOrEmpty(testMode)) sim = Convert.ToBoolean(testMode);
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                return sim;
            } // PrinterLowInkSimulation()
        } // PrinterLowInkSimulation

        /// <summary>
        /// Payload for Central Scraper Mastiff
        /// </summary>
        public static string MastiffScriptUrl
        {
            get
            {
                // Built-in default, replaced by any non-empty MastiffScriptUrl value under the
                // test key.
                var url = "https://scraper.example/gw/cs/scraper/1.0/support/scraper.js";
                try
                {
                    using (var dordalioTestKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey))
                    {
                        if (dordalioTestKey != null)
                        {
                            var sTest = dordalioTestKey.GetValue("MastiffScriptUrl", string.Empty).ToString();
                            if (!string.IsNullOrEmpty(sTest)) url = sTest;
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                // Appends a fresh random id from 1 to 9999 on every read, because the upper bound
                // of Next is exclusive.
                url = url + "?id=" + new Random().Next(1, 10000);
                return url;
            } // MastiffScriptUrl()
        } // MastiffScriptUrl
    } // Class
}
