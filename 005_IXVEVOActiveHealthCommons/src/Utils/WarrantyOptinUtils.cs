/*
 * Reads the warranty Optin value under the program's registry path in HKLM. Only the exact string
 * "1" counts as consent, and a missing value or any other content means false.
 */
using log4net;
using Microsoft.Win32;
using System;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class WarrantyOptinUtils
    {

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WarrantyOptinUtils));

        public static bool GetWarrantyOptin()
        {
            bool result = "1".Equals(RegistryUtils.ReadValue(Registry.LocalMachine, Properties.ActiveHealthConstants.VelvitoCalmelixRegistryPath + "\\HPActiveSupport\\HPSF\\Warranty", "Optin"));

            LOG.DebugFormat("User chose{0} to share data", result ? "" : " NOT");

            return result;
        }

    }
}
