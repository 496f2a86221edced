/*
 * The doctor's network calls to a printer: ping, and its LEDM (XML) pages over HTTP.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class HttpUtil
    {
        /// <summary>Whether the address answers a ping within the attempts (1 s each).</summary>
        internal static bool Ping(string ipOrHostName, int attempts = 1)
        {
            if (string.IsNullOrEmpty(ipOrHostName))
                return false;
            using (Ping ping = new Ping())
            {
                for (int attempt = 0; attempt < attempts; attempt++)
                {
                    try
                    {
                        if (ping.Send(ipOrHostName, 1000).Status == IPStatus.Success)
                            return true;
                    }
                    catch (PingException e)
                    {
                        LoggerUtil.LogException(e);
                    }
                }
            }
            return false;
        }

        /// <summary>The page's text; a failed request throws.</summary>
        internal static string ReadXmlData(string uri)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(uri);
        }

        /// <summary>The page's text (030's name for ReadXmlData).</summary>
        internal static string ReadData(string uri)
        {
            return ReadXmlData(uri);
        }

        /// <summary>Whether the printer serves the LEDM page at the path.</summary>
        internal static bool IsLedmUriSupported(string ipAddress, string path)
        {
            try
            {
                ReadXmlData("http://" + ipAddress + path);
                return true;
            }
            catch (WebException e)
            {
                LoggerUtil.LogException(e);
                return false;
            }
        }
    }
}
