namespace HPWPD.Utils
{
    /// <summary>
    /// Values are stored per device, keyed by serial number, so the same value name may hold
    /// different values for each device.
    /// </summary>
    internal interface IRegistryHelper
    {
        /// <summary>
        /// Sets the device related value in the registry.
        /// </summary>
        /// <param name="serinalNumber">Serial number of the device</param>
        /// <param name="valName">Name of Registry Value</param>
        /// <param name="val">Value of the registry Value</param>
        void SetValueForDevice(string serinalNumber, string valName, string val);
    }
}
