using System;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Core.Cloud;
using IXVEVO.ActiveHealth.Core.Json;
using IXVEVO.Talsatro.TransferInterface;
using IXVEVO.Talsatro.TransferInterface.AuthorizationControl;

namespace LibraryExamples
{
    /// <summary>
    /// Makes the library calls that the programs which would start them (the scheduled scan, the
    /// framework's report) are not in the repository to make, and prints what comes back.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: LibraryExamples scan | upload <file> | backlog add <file> | backlog clear | devices | verify <file>";

        private static int Main(string[] args)
        {
            // The libraries' warnings and errors (a refused backlog file, say) go to the console.
            var layout = new log4net.Layout.PatternLayout("%level %logger{1}: %message%newline") { IgnoresException = false };
            var console = new log4net.Appender.ConsoleAppender { Layout = layout, Threshold = log4net.Core.Level.Warn };
            console.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(console);
            switch (args.Length > 0 ? args[0] : "")
            {
                case "scan": return Scan();
                case "upload" when args.Length == 2: return Upload(new FileInfo(args[1]));
                case "backlog" when args.Length == 3 && args[1] == "add": new CloudStorageManager().AddToBacklog(new FileInfo(args[2])); return Backlog();
                case "backlog" when args.Length == 2 && args[1] == "clear": new CloudStorageManager().ClearBacklog(); return Backlog();
                case "devices": return Devices();
                case "verify" when args.Length == 2:
                    // WinVerifyTrust is a Windows call: under Mono every file fails the check.
                    Console.WriteLine("signed by the maker: " + HPSFReport.Validation.VerifyHPSignature(args[1]));
                    return 0;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }

        /// <summary>Runs the agents that the core's loader keeps, writes their JSON files and uploads each.</summary>
        private static int Scan()
        {
            FileVersioning.Instance.BeginTransaction();
            var files = new JsonBuilder().GetFilesForAgents();
            FileVersioning.Instance.Commit();
            int failed = 0;
            foreach (FileInfo file in files)
            {
                Console.WriteLine("collected " + file.FullName);
                failed += Upload(file);
            }
            return failed == 0 ? 0 : 1;
        }

        /// <summary>Uploads the file when the configuration file allows the transfer; a failed upload goes to the backlog.</summary>
        private static int Upload(FileInfo file)
        {
            try
            {
                AuthorizationController.DoAuthentication(new BaseCloudProperties());
            }
            catch (AuthorizationControlException e)
            {
                Console.WriteLine("refused: " + e.Message + " (" + e.InterventionLevel + ")");
                return 1;
            }
            var manager = new CloudStorageManager();
            manager.Connect();
            bool uploaded = manager.UploadFile(file);
            Console.WriteLine((uploaded ? "uploaded " : "not uploaded ") + file.Name);
            Backlog();
            return uploaded ? 0 : 1;
        }

        private static int Backlog()
        {
            Console.WriteLine("backlog: " + new FolderManager(new BaseCloudProperties(), typeof(Program)).BacklogFiles.Count() + " file(s)");
            return 0;
        }

        /// <summary>Counts the framework's pending updates and messages of the computer and of the printers.</summary>
        private static int Devices()
        {
            string version = ProductConfig.Common.GetDORDALIOVersion;
            int major = version.Length > 0 ? new Version(version).Major : 0;
            int updates = 0, messages = 0, importantUpdates = 0, importantMessages = 0;
            bool closed = false;
            ProductConfig.DevicesInfo.GetPCData(major, ref updates, ref messages, ref importantUpdates, ref importantMessages, ref closed);
            Console.WriteLine("framework {0}: PC updates {1} ({2} important), messages {3} ({4} important)", version, updates, importantUpdates, messages, importantMessages);
            updates = messages = importantUpdates = importantMessages = 0;
            ProductConfig.DevicesInfo.GetPrinterData(major, ref updates, ref messages, ref importantUpdates, ref importantMessages, ref closed);
            Console.WriteLine("printers: updates {0} ({1} important), messages {2} ({3} important), channel closed {4}", updates, importantUpdates, messages, importantMessages, closed);
            return 0;
        }
    }
}
