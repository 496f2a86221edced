using System.Management;
using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// This computer: serial number (Win32_BIOS), product number and model (Win32_ComputerSystem),
    /// product line; the checker's SimulateSKU and SimulateSerial values stand for another one.
    /// </summary>
    public class ComputerProduct : GenericProductBase
    {
        public bool IsSimulatedSKU;

        protected override int AssumedBaseWarrantyPeriod => 1;

        public ComputerProduct(warrantyInfo warranty)
        {
            Warranty = warranty;
            ProductLineGroup = "NPC";
            SerialNumber = Wmi("Win32_BIOS", "SerialNumber");
            ProductNumber = Wmi("Win32_ComputerSystem", "SystemSKUNumber");
            ProductName = Wmi("Win32_ComputerSystem", "Model");
            ProductLineCode = JalleTro.Models.SystemInfo.GetPCProductLine();
            string simulatedSku = Common.WarrantyCheckerRegKey?.GetValue("SimulateSKU", string.Empty).ToString();
            if (!string.IsNullOrEmpty(simulatedSku))
            {
                IsSimulatedSKU = true;
                ProductNumber = simulatedSku;
                SerialNumber = Common.WarrantyCheckerRegKey.GetValue("SimulateSerial", SerialNumber).ToString();
            }
        }

        private static string Wmi(string className, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
                    foreach (ManagementObject mo in searcher.Get())
                        if (mo[property] != null)
                            return mo[property].ToString().Trim();
            }
            catch (ManagementException)
            {
            }
            return string.Empty;
        }
    }
}
