using Microsoft.Win32;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// Whether the Lighthouse (TPM) package is installed beside this one: its key exists under the
    /// vendor's registry path.
    /// </summary>
    public static class LighthouseInformation
    {
        public static bool Installed
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ActiveHealthConstants.VelvitoCalmelixRegistryPath + @"\Lighthouse"))
                    return key != null;
            }
        }
    }
}
