using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Microsoft.Win32;
using Xunit;

namespace SupportTests
{
    public class LibraryExamplesTests
    {
        private static string Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", "LibraryExamples.exe " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = TestFolder.Path
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                return output;
            }
        }

        [Fact]
        public void RefusedUploadGoesToTheBacklogAndTheNextUploadSendsItsOwnFile()
        {
            string cps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Hewlett-Calmelix", "IXVEVO Active Health", "CPS Configuration Files");
            Directory.CreateDirectory(cps);
            File.WriteAllText(Path.Combine(cps, "HPActiveHealth.cps"), "AdpEndpoint=http://localhost:18095\nTransferDataHold=true\n");
            Assert.Contains("refused: Transmission was temporarily disabled (HOLD)", Run("upload LibraryExamples.exe"));

            File.WriteAllText(Path.Combine(cps, "HPActiveHealth.cps"), "AdpEndpoint=http://localhost:18095\n");
            string refused = Path.Combine(Path.GetTempPath(), "refused.json"), sent = Path.Combine(Path.GetTempPath(), "sent.json");
            File.WriteAllText(refused, "{\"a\":1}");
            File.WriteAllText(sent, "{\"b\":2}");
            Assert.Contains("backlog: 0 file(s)", Run("backlog clear"));
            // Stands in for the data platform: refuses while accept is false, else keeps each post.
            bool accept = false;
            string received = "";
            var platform = StandInServer.Serve("http://localhost:18095/", context =>
            {
                if (accept)
                    received += context.Request.Url.AbsolutePath + " " + new StreamReader(context.Request.InputStream).ReadToEnd() + "\n";
                context.Response.StatusCode = accept ? 200 : 503;
                context.Response.Close();
            });
            try
            {
                string output = Run("upload " + refused);
                Assert.Contains("not uploaded refused.json", output);
                Assert.Contains("backlog: 1 file(s)", output);

                accept = true;
                output = Run("upload " + sent);
                Assert.Contains("uploaded sent.json", output);
                Assert.Equal("/active-health/sent.json {\"b\":2}\n", received);
                // The backlog file's hash was not recorded, for this program does not carry the
                // maker's signature, so the flush refuses it as tampered with.
                Assert.Contains("backlog: 1 file(s)", output);
                Assert.Contains("refused.json has been tampered with", output);
            }
            finally
            {
                platform.Close();
            }
        }

        [Fact]
        public void DevicesCountTheFrameworksPendingUpdatesAndMessages()
        {
            const string Framework = @"Software\IXVEVO\HPActiveSupport";
            Registry.LocalMachine.DeleteSubKeyTree(Framework + @"\ServiceManager", false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Framework))
                key.SetValue("Version", "8.1.0.0");
            AddItem("Issues", "1", "ActionType=Update", "ActionImportance=Critical", "SPSize=100");
            AddItem("Issues", "2", "ActionType=Update", "ActionImportance=Normal", "SPSize=0");
            AddItem("Issues", "3", "ActionType=Message", "ActionImportance=Tip");
            AddItem("Issues", "4", "ActionType=Message", "ActionImportance=Critical", "Activity=done");
            AddItem("DeviceUpdates", "5", "IsActive=1", "ActionImportance=Critical", "SPSize=20");
            AddItem("DeviceUpdates", "6", "IsActive=0", "SPSize=20");
            AddItem("DeviceMessages", "7", "ActionImportance=Tip");

            string output = Run("devices");
            Assert.Contains("framework 8.1.0.0: PC updates 1 (1 important), messages 1 (0 important)", output);
            Assert.Contains("printers: updates 1 (1 important), messages 1 (0 important), channel closed True", output);
        }

        private static void AddItem(string list, string guid, params string[] values)
        {
            using (RegistryKey item = Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\HPActiveSupport\ServiceManager\" + list + @"\" + guid))
                foreach (string value in values)
                    item.SetValue(value.Split('=')[0], value.Split('=')[1]);
        }
    }
}
