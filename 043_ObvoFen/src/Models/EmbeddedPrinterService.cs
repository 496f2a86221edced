using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Ixvevo.DataCollection;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace ObvoFen.Models
{
    /// <summary>The printer's embedded web service: its automatic firmware update setting, read through 030's PrinterInfoLedmHelper.</summary>
    internal static class EmbeddedPrinterService
    {
        internal static EAutoFirmwareUpdateStatus GetPrinterAutomaticFirmwareUpdateStatus(PrinterDevice printer)
        {
            if (!PrinterInfoLedmHelper.IsAutoFirmwareUpdateEnabled(printer?.Location, out string setting))
                return EAutoFirmwareUpdateStatus.NotDetected;
            return setting == "on" ? EAutoFirmwareUpdateStatus.Enabled : setting == "off" ? EAutoFirmwareUpdateStatus.Disabled : EAutoFirmwareUpdateStatus.NotDetected;
        }

        /// <summary>
        /// Writes the setting back on the Config page that the helper reads (WebFWUpdate, else FWUpdateJob), in the page's
        /// own form (true/false or enabled/disabled); false when the printer refuses.
        /// </summary>
        internal static bool SetPrinterAutomaticFirmwareUpdate(PrinterDevice printer, bool enable)
        {
            try
            {
                string service = HttpUtil.ReadData("https://" + printer.Location + "/FirmwareUpdate/FirmwareUpdateDyn.xml").Contains("WebFWUpdate") ? "WebFWUpdate" : "FWUpdateJob";
                string configUri = "https://" + printer.Location + "/FirmwareUpdate/" + service + "/Config";
                XElement config = XElement.Parse(HttpUtil.ReadData(configUri));
                XElement automaticUpdate = config.Descendants().FirstOrDefault(e => e.Name.LocalName == "AutomaticUpdate");
                if (automaticUpdate == null)
                    return false;
                automaticUpdate.Value = bool.TryParse(automaticUpdate.Value, out _) ? (enable ? "true" : "false") : (enable ? "enabled" : "disabled");
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                    client.UploadString(configUri, "PUT", config.ToString());
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
