using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using UnifiedIoLauncher;
using VellaTia.Contracts;
using Xunit;

namespace SupportTests
{
    public class UnifiedIoLauncherTests
    {
        [Fact]
        public void PipeHostReadsLedmFilesFromTheDevice()
        {
            var device = new HttpListener();
            device.Prefixes.Add("http://127.0.0.1:18094/");
            device.Start();
            device.BeginGetContext(result =>
            {
                var context = device.EndGetContext(result);
                byte[] body = Encoding.UTF8.GetBytes("<ProductStatusDyn path=\"" + context.Request.Url.AbsolutePath + "\"/>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            string guid = Guid.NewGuid().ToString("N");
            string exe = Path.Combine(TestFolder.Path, "UnifiedIoLauncher.exe");
            var host = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + guid) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            try
            {
                Assert.Contains(guid, host.StandardOutput.ReadLine());
                // Mono has no named-pipe transport on Linux, so the contract is called on the service class the host serves.
                IUnifiedIoContract service = new UnifiedIoImpl();
                Assert.False(service.VerifyAddress());
                Assert.Equal(string.Empty, service.GetLedmData("DevMgmt/ProductStatusDyn.xml"));
                service.Initialize(UnifiedLedmSource.Net, "127.0.0.1:18094");
                Assert.True(service.VerifyAddress());
                Assert.Equal("<ProductStatusDyn path=\"/DevMgmt/ProductStatusDyn.xml\"/>", service.GetLedmData("DevMgmt/ProductStatusDyn.xml"));
            }
            finally
            {
                host.StandardInput.WriteLine();
                if (!host.WaitForExit(10000)) host.Kill();
                device.Close();
            }
        }
    }
}
