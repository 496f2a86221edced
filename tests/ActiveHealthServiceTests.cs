using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.ActiveHealth.Agents.Graphics;
using IXVEVO.ActiveHealth.Agents.PnPDevice;
using IXVEVO.ActiveHealth.Agents.StorageUsage;
using IXVEVO.ActiveHealth.API.Agents;
using IXVEVO.ActiveHealth.API.DataGeneration;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Core.Agents;
using Xunit;

namespace SupportTests
{
    [Collection("WMI repository")]
    public class ActiveHealthServiceTests
    {
        [Fact]
        public void ServiceStartsUnderTheServiceHostAndStopsOnRequest()
        {
            string dir = TestFolder.Path;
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
    
        private class AgentList : IAgentLoader
        {
            private readonly Agent[] _agents;
            public AgentList(params Agent[] agents) { _agents = agents; }
            public List<Agent> LoadAgents() => _agents.ToList();
        }

        internal static void UseWmiRepository(string json)
        {
            string repository = Path.GetTempFileName();
            File.WriteAllText(repository, json);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);
        }

        [Fact]
        public void AgentRunnerWritesWhatTheAgentsCollectWithTheUnit()
        {
            UseWmiRepository(@"{""Win32_BIOS"": [{""SerialNumber"": ""SN-1""}], ""Win32_ComputerSystemProduct"": [{""UUID"": ""UUID-1""}],
                ""Win32_VideoController"": [{""Name"": ""Adapter"", ""AdapterRAM"": 4294967296, ""CurrentHorizontalResolution"": 1920, ""CurrentVerticalResolution"": 1080, ""DeviceID"": ""VideoController1""}]}");
            File.Delete(Path.Combine(ActiveHealthConstants.AgentStateFolder, typeof(GraphicsAgent).FullName + ".dat"));

            // State files are written on commit, as for any change of the agents' files.
            FileVersioning.Instance.BeginTransaction();
            var files = new AgentRunner(new AgentList(new GraphicsAgent())).Run();
            FileVersioning.Instance.Commit();

            string json = File.ReadAllText(files.Single().FullName);
            Assert.Contains("\"sn\": \"SN-1\"", json);
            Assert.Contains("\"uuid\": \"UUID-1\"", json);
            Assert.Contains("Adapter", json);
            Assert.Contains("1920 x 1080", json);
        }
    
        private static List<FileInfo> RunGraphicsAgentOn(params string[] adapters)
        {
            UseWmiRepository(@"{""Win32_BIOS"": [{""SerialNumber"": ""SN-1""}], ""Win32_ComputerSystemProduct"": [{""UUID"": ""UUID-1""}], ""Win32_VideoController"": ["
                + string.Join(",", adapters.Select(name => @"{""Name"": """ + name + @""", ""DeviceID"": """ + name + @"""}")) + "]}");
            FileVersioning.Instance.BeginTransaction();
            var files = new AgentRunner(new AgentList(new GraphicsAgent())).Run();
            FileVersioning.Instance.Commit();
            return files;
        }

        [Fact]
        public void AgentReportsAGoneAdapterAsMissingOnceAndAnUnchangedOneNotAgain()
        {
            File.Delete(Path.Combine(ActiveHealthConstants.AgentStateFolder, typeof(GraphicsAgent).FullName + ".dat"));
            RunGraphicsAgentOn("Adapter A", "Adapter B");

            string json = File.ReadAllText(RunGraphicsAgentOn("Adapter B").Single().FullName);
            Assert.Contains("\"missing\"", json);
            Assert.Contains("Adapter A", json);
            Assert.DoesNotContain("Adapter B", json);
            Assert.Empty(RunGraphicsAgentOn("Adapter B"));
        }

        [Fact]
        public void AgentKeepsThePredictiveFailureStatusOfADevice()
        {
            UseWmiRepository(@"{""Win32_BIOS"": [{""SerialNumber"": ""SN-1""}], ""Win32_ComputerSystemProduct"": [{""UUID"": ""UUID-1""}],
                ""Win32_PnPEntity"": [{""Name"": ""Disk"", ""DeviceID"": ""IDE\\DISK1"", ""Status"": ""Pred Fail""}]}");
            File.Delete(Path.Combine(ActiveHealthConstants.AgentStateFolder, typeof(PnPDeviceAgent).FullName + ".dat"));
            FileVersioning.Instance.BeginTransaction();
            var files = new AgentRunner(new AgentList(new PnPDeviceAgent())).Run();
            FileVersioning.Instance.Commit();

            Assert.Contains("\"pred fail\"", File.ReadAllText(files.Single().FullName));
        }

        [Fact]
        public void StagedTextForOneFileNamedTwiceIsWrittenWhole()
        {
            string path = Path.GetTempFileName();
            FileVersioning.Instance.BeginTransaction();
            FileVersioning.Instance.AppendString(new FileInfo(path), "first");
            FileVersioning.Instance.AppendString(new FileInfo(path), "second");
            FileVersioning.Instance.Commit();

            Assert.Equal("first" + Environment.NewLine + "second", File.ReadAllText(path));
        }

        [Fact]
        public void ACommitThatCannotWriteAStagedFileFails()
        {
            FileVersioning.Instance.BeginTransaction();
            FileVersioning.Instance.SetString(new FileInfo(Path.Combine(Path.GetTempPath(), "no-such-folder", "state.txt")), "text");
            Assert.ThrowsAny<IOException>(() => FileVersioning.Instance.Commit());
        }

        private class StorageUsageAgentWithUnreadableDocuments : StorageUsageAgent
        {
            protected override int GetFolderSize(Environment.SpecialFolder folder)
            {
                return folder == Environment.SpecialFolder.Personal ? -1 : folder == Environment.SpecialFolder.UserProfile ? 100 : 0;
            }
        }

        [Fact]
        public void StorageUsageKeepsAnUnreadableFolderOutOfTheOtherFigures()
        {
            UseWmiRepository(@"{""Win32_BIOS"": [{""SerialNumber"": ""SN-1""}], ""Win32_ComputerSystemProduct"": [{""UUID"": ""UUID-1""}],
                ""Win32_DiskDrive"": [{""Size"": 1048576000}], ""Win32_LogicalDisk"": [{""FreeSpace"": 524288000}]}");
            var agent = new StorageUsageAgentWithUnreadableDocuments();
            File.Delete(Path.Combine(ActiveHealthConstants.AgentStateFolder, agent.GetType().FullName + ".dat"));
            FileVersioning.Instance.BeginTransaction();
            var files = new AgentRunner(new AgentList(agent)).Run();
            FileVersioning.Instance.Commit();

            string json = File.ReadAllText(files.Single().FullName);
            Assert.Contains("\"1\": -1", json);
            Assert.Contains("\"5\": 100", json);
            Assert.Contains("\"8\": 400", json);
        }

        [Fact]
        public void CoreLoaderRemovesAgentsWhoseCountryOrPlatformRulesDoNotMatch()
        {
            var loader = new CoreAgentLoader();
            string rules = "Battery={Country={US,BR}},Thermal={Country={^BR}},Bios={Platform={8470}},Graphics={Country={US},Platform={^8470}}";
            Assert.Equal(new[] { "Thermal", "Bios", "Graphics" }, loader.GetAgentsToBeRemoved(rules, "BR", "1234"));
            Assert.Equal(new[] { "Graphics" }, loader.GetAgentsToBeRemoved(rules, "US", "8470"));
            Assert.Empty(loader.GetAgentsToBeRemoved(null, "US", "8470"));
        }
    }
}
