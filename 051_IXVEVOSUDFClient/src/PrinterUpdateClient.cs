using System.Collections.Generic;
using IXVEVO.SUDFClient.ScanParams;
using IXVEVO.SUDFClient.ScanResult;
using IXVEVO.SUDFClient.Task;

namespace IXVEVO.SUDFClient
{
    /// <summary>The client's entry: a printer's updates, fetched from the update service and compared with what is installed.</summary>
    public static class PrinterUpdateClient
    {
        /// <summary>
        /// Downloads the service's answer for the printer (kept in a file), then detects each update's
        /// status from that file; the failures are in Session.Instance.Error.
        /// </summary>
        public static List<IScanResult> GetUpdates(PrinterParams printer)
        {
            new DownloadPrinterUpdateTask().Run(printer);
            return new DetectPrinterUpdateTask().StartDetect(printer);
        }
    }
}
