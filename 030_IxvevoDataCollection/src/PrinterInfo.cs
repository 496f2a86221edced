namespace Ixvevo.DataCollection
{
    /// <summary>A network printer's data, read from its LEDM pages (PrinterInfoLedmHelper).</summary>
    internal class PrinterInfo
    {
        private readonly string ipAddress;

        /// <summary>Asks the printer at the address whether it serves LEDM pages.</summary>
        internal PrinterInfo(string ipAddress)
        {
            this.ipAddress = ipAddress;
            PrinterInfoLedmHelper.isPrinterLedmSupported = PrinterInfoLedmHelper.IsLedmUriSupported(ipAddress);
        }

        internal string GetFamilyModelName()
        {
            PrinterInfoLedmHelper.GetFamilyModelName(ipAddress, out string modelName);
            return modelName;
        }

        internal string GetProductNumber()
        {
            PrinterInfoLedmHelper.GetProductNumber(ipAddress, out string productNumber);
            return productNumber;
        }

        internal string GetMACAddress()
        {
            return PrinterInfoLedmHelper.GetMACAddress(ipAddress);
        }
    }
}
