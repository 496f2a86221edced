using System.Collections.Generic;
using Microsoft.Win32;

namespace MitaLia.DORDALIO8Converter
{
    /// <summary>Gives the framework's device list each device's number of updates to install.</summary>
    public static class DORDALIO9Saver
    {
        /// <summary>Devices\&lt;serial&gt;\UpdateCount, for each device with saved updates.</summary>
        public static void SaveToFile()
        {
            foreach (string serialNumber in DeviceUtil.GetSerialNumberList(false))
            {
                int count = FileUtil.LoadFromFileWithoutHistory(new List<string> { serialNumber }).FindAll(update => update.CanBeDetected == "0").Count;
                using (RegistryKey device = Registry.LocalMachine.CreateSubKey(SharedCommon.DeviceKeyPath + "\\" + serialNumber))
                    device.SetValue("UpdateCount", count.ToString());
            }
        }
    }
}
