using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace SupportTests
{
    public class LHAdminTests
    {
        private const string Status = @"Software\Velvito-Calmelix\LHAdmin";
        private const string Settings = @"Software\Velvito-Calmelix\HPActiveSupport\HPSF";
        private const string UninstallEntry = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\LHAdminTests";

        /// <summary>Runs LHAdmin with a Program Files folder that holds the framework or not; returns that folder.</summary>
        private static string Run(string arguments, bool frameworkInstalled)
        {
            string programFiles = Path.Combine(Path.GetTempPath(), "LHAdminTests" + Guid.NewGuid().ToString("N"));
            string framework = Path.Combine(programFiles, "IXVEVO", "IXVEVO Support Framework");
            Directory.CreateDirectory(framework);
            if (frameworkInstalled)
            {
                File.WriteAllText(Path.Combine(framework, "HPSF.exe"), "");
            }
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestFolder.Path, "LHAdmin.exe") + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["ProgramFiles"] = programFiles;
            start.EnvironmentVariables["ProgramFiles(x86)"] = programFiles;
            Process.Start(start).WaitForExit(60000);
            return framework;
        }

        private static void AssertStatus(int statusCode, int detailCode)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Status))
            {
                Assert.Equal(statusCode + "/" + detailCode, key.GetValue("StatusCode") + "/" + key.GetValue("DetailCode"));
            }
        }

        [Fact]
        public void ActivateWithASettingTurnsOnSilentModeWithThatInstallOption()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Settings, false);
            Run("/a /o=3", true);
            AssertStatus(0, 0);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Settings))
            {
                Assert.Equal("1", key.GetValue("SilentMode"));
                Assert.Equal("3", key.GetValue("SoftpaqInstallOption"));
            }
        }

        [Fact]
        public void UninstallRunsTheFrameworksUninstallCommand()
        {
            string framework = Path.Combine(Path.GetTempPath(), "LHAdminTestsUninstalled");
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(UninstallEntry))
            {
                entry.SetValue("DisplayName", "IXVEVO Support Framework");
                entry.SetValue("UninstallString", "/bin/mkdir \"" + framework + "\"");
            }
            try
            {
                Directory.CreateDirectory(framework);
                Directory.Delete(framework);
                Run("/u", true);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallEntry, false);
            }
            Assert.True(Directory.Exists(framework));
            AssertStatus(0, 0);
        }

        [Theory]
        [InlineData("", false, 1, 1)]            // no parameters
        [InlineData("/u /o=1", true, 1, 2)]      // /o goes only with /a, /d or /i
        [InlineData("/o=4", true, 1, 2)]         // a setting other than 1, 2 or 3
        [InlineData("/o=2", false, 2, 5)]        // setting the options of a framework that is not installed
        [InlineData("/i", false, 3, 6)]          // the redirector that names the download is not reached
        public void EachRunReportsWhyItDidNothing(string arguments, bool frameworkInstalled, int statusCode, int detailCode)
        {
            Run(arguments, frameworkInstalled);
            AssertStatus(statusCode, detailCode);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Status))
            {
                Assert.Equal(arguments, key.GetValue("ActionParameters"));
            }
        }
    }
}
