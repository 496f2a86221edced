using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.SUDFClient;
using IXVEVO.SUDFClient.Model;
using IXVEVO.SUDFClient.Report;
using IXVEVO.SUDFClient.ScanParams;
using Microsoft.Win32;
using Xunit;

namespace SupportTests
{
    public class PrinterUpdateClientTests
    {
        [Fact]
        public void APrintersUpdatesAreTheNewestOfEachTitleWithTheirInstalledStatus()
        {
            // The driver is installed at the version that the service offers; the tool is not.
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5B0F0001-0000-0000-0000-000000000001}"))
                entry.SetValue("DisplayVersion", "2.0");
            string request = null;
            var service = StandInServer.Serve("http://localhost:8096/", context =>
            {
                request = context.Request.Url.AbsolutePath + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes("{\"Sequence\":1,\"PrinterUpdates\":[" +
                    "{\"SoftwareId\":\"d1\",\"Title\":\"Driver\",\"Version\":\"1.0\",\"Identifier\":\"{5B0F0001-0000-0000-0000-000000000001}\"}," +
                    "{\"SoftwareId\":\"d2\",\"Title\":\"Driver\",\"Version\":\"2.0\",\"Identifier\":\"{5B0F0001-0000-0000-0000-000000000001}\"}," +
                    "{\"SoftwareId\":\"t1\",\"Title\":\"Tool\",\"Version\":\"3.1\",\"Identifier\":\"{5B0F0002-0000-0000-0000-000000000002}\"}]}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                var updates = PrinterUpdateClient.GetUpdates(new PrinterParams { ProductNumber = "CZ993A", Client = "MitaLia", LC = "en", CC = "us", OS = "win10" })
                    .Cast<SUDFPrinterUpdate>().ToList();

                Assert.StartsWith("/GetPrinterUpdates {", request);
                Assert.Contains("\"productNumber\":\"CZ993A\"", request);
                Assert.Equal(new[] { "d2 current", "t1 not installed" }, updates.Select(u => u.SoftwareId + " " + u.Status));
                Assert.Equal("1", Session.Instance.UpdCount);
            }
            finally
            {
                service.Close();
            }
        }
    }
}
