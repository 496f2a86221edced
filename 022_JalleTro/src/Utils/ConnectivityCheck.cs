using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace JalleTro.Utils
{
    public static class ConnectivityCheck
    {
        /// <summary>
        /// Whether a network that reaches further than this machine is up; the reminder's key may
        /// simulate none with SimulateNoInternet = True.
        /// </summary>
        public static bool isInternetConnected(RegistryKey reminderKey)
        {
            if (reminderKey != null && Convert.ToBoolean(reminderKey.GetValue("SimulateNoInternet", "False")))
            {
                return false;
            }
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
