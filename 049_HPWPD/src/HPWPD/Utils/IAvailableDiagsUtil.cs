/*
 * Declares a one-method contract that returns a string for a device's serial number, product type
 * and remote flag.
 */
namespace HPWPD.Utils
{
    internal interface IAvailableDiagsUtil
    {
        /// <summary>
        /// Callers may omit productLineCode, which then arrives as null.
        /// </summary>
        string GetAvailableDiags(string serialNumber, string productType, bool isRemote, string productLineCode = null);
    }
}
