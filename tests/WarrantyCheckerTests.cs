using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace SupportTests
{
    public class WarrantyCheckerTests
    {
        private const string Warranty = @"Software\Wow6432Node\IXVEVO\HPActiveSupport\HPSF\Warranty";

        [Fact]
        public void CheckOfAProductAndSerialStoresTheDatesThatTheServiceGives()
        {
            // The user's consent to send the numbers, and no earlier check of this serial number.
            using (RegistryKey warranty = Registry.LocalMachine.CreateSubKey(Warranty))
            {
                warranty.SetValue("Optin", "1");
            }
            Registry.LocalMachine.DeleteSubKeyTree(Warranty + @"\TH026BG1JV", false);
            string request = null;
            // Stands in for the warranty service at the address of the checker's settings.
            var service = new HttpListener();
            service.Prefixes.Add("http://localhost:8094/");
            service.Start();
            service.BeginGetContext(ar =>
            {
                var context = service.EndGetContext(ar);
                request = context.Request.Url.PathAndQuery + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes("{\"Devices\":[{\"SerialNumber\":\"TH026BG1JV\",\"ProductNumber\":\"M2U75A\",\"State\":\"\",\"MsgCodes\":\"\",\"Entitlements\":" +
                    "[{\"WarrantyType\":1,\"StatusCode\":1,\"WarrantyStartDate\":\"2023-03-14\",\"WarrantyEndDate\":\"2024-03-13\"}]}]}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            try
            {
                string exe = Path.Combine(TestFolder.Path, "BRIVAZA.exe");
                Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" /s M2U75A:TH026BG1JV") { UseShellExecute = false }).WaitForExit(60000);
            }
            finally
            {
                service.Close();
            }
            Assert.Contains("/devices/warranty/v2?CountryCode=US&Locale=en-US", request);
            Assert.Contains("\"SerialNumber\":\"TH026BG1JV\",\"ProductNumber\":\"M2U75A\"", request);
            using (RegistryKey unit = Registry.LocalMachine.OpenSubKey(Warranty + @"\TH026BG1JV"))
            {
                Assert.Equal("20230314", unit.GetValue("WSD"));
                Assert.Equal("20240313", unit.GetValue("WED"));
                Assert.Equal("1", unit.GetValue("WarrantyType"));
            }
        }

        [Theory]
        [InlineData("0", "TH026BG1JW")]  // the user has not consented
        [InlineData("1", "TH02#")]       // a serial number of the wrong form
        public void NoLookUpWithoutConsentOrOfASerialNumberOfTheWrongForm(string optin, string serial)
        {
            using (RegistryKey warranty = Registry.LocalMachine.CreateSubKey(Warranty))
            {
                warranty.SetValue("Optin", optin);
            }
            Registry.LocalMachine.DeleteSubKeyTree(Warranty + @"\" + serial, false);
            bool asked = false;
            var service = new HttpListener();
            service.Prefixes.Add("http://localhost:8094/");
            service.Start();
            service.BeginGetContext(ar => { try { service.EndGetContext(ar).Response.Close(); asked = true; } catch (Exception) { } }, null);
            try
            {
                string exe = Path.Combine(TestFolder.Path, "BRIVAZA.exe");
                Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" /s M2U75A:" + serial) { UseShellExecute = false }).WaitForExit(60000);
            }
            finally
            {
                service.Close();
            }
            Assert.False(asked);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Warranty + @"\" + serial));
        }
    }
}
