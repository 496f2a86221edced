using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MitaLia
{
    public static class WebUtil
    {
        /// <summary>
        /// Asks each update's download for its size (Content-Length of a HEAD request); true when a
        /// size was found.
        /// </summary>
        public static bool SaveActionsSizeWithResultUseCDN(List<Update> updates)
        {
            bool found = false;
            foreach (Update update in updates)
            {
                if (string.IsNullOrEmpty(update.UrlResultUI))
                    continue;
                try
                {
                    WebRequest request = WebRequest.Create(update.UrlResultUI);
                    request.Method = "HEAD";
                    using (WebResponse response = request.GetResponse())
                    {
                        if (response.ContentLength > 0)
                        {
                            update.SPSize = (int)response.ContentLength;
                            found = true;
                        }
                    }
                }
                catch (WebException)
                {
                }
            }
            return found;
        }

        /// <summary>
        /// The picture of the device being scanned: the Devices key's ImageUrl, downloaded once into
        /// the data folder; empty when there is none.
        /// </summary>
        public static string GetDeviceImage()
        {
            string url = DeviceUtil.GetDeviceKeyValue("ImageUrl", SharedCommon.SerialNumberToScan);
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            string file = Path.Combine(FileUtil.DataFolder, "Images", SharedCommon.SerialNumberToScan + Path.GetExtension(new Uri(url).AbsolutePath));
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                try
                {
                    using (WebClient client = new WebClient())
                        client.DownloadFile(url, file);
                }
                catch (WebException)
                {
                    return string.Empty;
                }
            }
            return file;
        }
    }
}
