using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SupportTests
{
    public class ActiveHealthServiceTests
    {
        [Fact]
        public void ServiceStartsUnderTheServiceHostAndStopsOnRequest()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string log = Path.Combine(dir, "Logs", "ActiveHealthService.log");
            File.Delete(log);
            string lockFile = Path.Combine(Path.GetTempPath(), "ahtest-" + Guid.NewGuid() + ".lock");
            var host = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe -d:\"" + dir + "\" -l:\"" + lockFile + "\" ActiveHealthService.exe") { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 100 && !(File.Exists(log) && ReadShared(log).Contains("service will end")); i++) Thread.Sleep(100);
                Assert.Contains("Service Started", ReadShared(log));
                Assert.Contains("Loaded 0 service agents", ReadShared(log));
            }
            finally
            {
                Process.Start("kill", "-TERM " + host.Id).WaitForExit();
                if (!host.WaitForExit(10000)) host.Kill();
            }
            Assert.Contains("Stopping now", ReadShared(log));
        }

        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
