using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ObvoFen.Models
{
    /// <summary>The printer's embedded web service: its automatic firmware update setting (LEDM FirmwareUpdate/WebFWUpdate/Config).</summary>
    internal static class EmbeddedPrinterService
    {
        private static string ConfigUri(PrinterDevice printer) => "http://" + printer.Location + "/FirmwareUpdate/WebFWUpdate/Config";

        /// <summary>The printer's firmware update page, and in it the AutomaticUpdate element (null when it has none).</summary>
        private static XElement ReadConfig(WebClient client, PrinterDevice printer, out XElement automaticUpdate)
        {
            XElement config = XElement.Parse(client.DownloadString(ConfigUri(printer)));
            automaticUpdate = config.Descendants().FirstOrDefault(e => e.Name.LocalName == "AutomaticUpdate");
            return config;
        }

        internal static EAutoFirmwareUpdateStatus GetPrinterAutomaticFirmwareUpdateStatus(PrinterDevice printer)
        {
            if (string.IsNullOrEmpty(printer?.Location))
                return EAutoFirmwareUpdateStatus.NotDetected;
            using (WebClient client = new WebClient())
            {
                ReadConfig(client, printer, out XElement automaticUpdate);
                if (automaticUpdate == null)
                    return EAutoFirmwareUpdateStatus.NotDetected;
                return automaticUpdate.Value.Equals("enabled", StringComparison.OrdinalIgnoreCase) ? EAutoFirmwareUpdateStatus.Enabled : EAutoFirmwareUpdateStatus.Disabled;
            }
        }

        /// <summary>Writes the setting back (PUT of the page with AutomaticUpdate changed); false when the printer refuses.</summary>
        internal static bool SetPrinterAutomaticFirmwareUpdate(PrinterDevice printer, bool enable)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    XElement config = ReadConfig(client, printer, out XElement automaticUpdate);
                    if (automaticUpdate == null)
                        return false;
                    automaticUpdate.Value = enable ? "enabled" : "disabled";
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                    client.UploadString(ConfigUri(printer), "PUT", config.ToString());
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
