/*
 * Runs the warranty tool: it hooks an unhandled-exception logger, enables TLS for web calls and
 * deletes leftover output files before choosing a WSD run from the arguments. "/f" reads serials
 * from a file, "/s" takes one "product:serial" pair, and "/u" or no arguments check the local PC.
 * Those local-PC runs exit early when the BIOS product or serial number is missing. A third and
 * fourth argument of "/u hpwc" change Utilities.user before the chosen run. Debug logging marks
 * the start and end of the session and is flushed at the end.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Windows.Forms;

namespace BRIVAZA
{
    static class Program
    {
        private static string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Ends with a backslash so file names can be appended directly.
        /// </summary>
        private static string path = appdata + "\\HP\\HP Support Framework\\Warranty\\";

        [STAThread]
        static void Main(string[] args)
        {
            // Registered before anything else, so later failures, including bad arguments, are
            // logged and end the process.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            DebugLog.Init(Application.ProductName, false);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion.ToString() + "============", DebugLog.IndentType.None);
            }
            try
            {
                // Enables TLS 1.0, 1.1 and 1.2 for every later web request in this process,
                // replacing the previous setting.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // All the cleanup shares one try block, so the first failure skips the remaining
                // deletions while the run still goes on.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (File.Exists(path + "HP_WSD.dat"))
                {
                    File.Delete(path + "HP_WSD.dat");
                }
                if (File.Exists(path + "HPCASL.dat"))
                {
                    File.Delete(path + "HPCASL.dat");
                }
                if (File.Exists(path + "WSLog.xml"))
                {
                    File.Delete(path + "WSLog.xml");
                }
                // This log sits one level above the Warranty folder.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\HP\\HP Support Framework\\warLog.xml"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\HP\\HP Support Framework\\warLog.xml");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception creating Warranty folder: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            if (args.Length != 0)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Argument = " + args[0], DebugLog.IndentType.None);
                }
                // Stored for every switch, so the first argument is recorded even for the plain
                // "/u" form.
                IISLog.Param = args[0];

                // Only the exact pair "/u hpwc" in third and fourth place changes the user, to
                // lowercase "hpwc"; "/s PN:SN /u hpwc" changes it, while "/s PN:SN /u other"
                // leaves it alone.
                if (args.Length > 2)
                {
                    if (args[2].ToLowerInvariant() == "/u" || args[2].ToLowerInvariant() == "-u")
                    {
                        if (args.Length > 3 && args[3].ToLowerInvariant() == "hpwc")
                        {
                            Utilities.user = args[3].ToLowerInvariant();
                        }
                    }
                }
                if (args[0].ToLowerInvariant() == "/f" || args[0].ToLowerInvariant() == "-f")
                {
                    // Overrides any user set above with uppercase "HPWC". args[1] must name the
                    // file; otherwise the index error reaches the unhandled-exception handler.
                    Utilities.user = "HPWC";
                    ArrayList arraylist = readTestSNs(args[1]);
                    if (arraylist == null || arraylist.Count == 0)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Test SNs is empty from the file", DebugLog.IndentType.None);
                        }
                        return;
                    }
                    WSD ws = new WSD(arraylist);
                    ws.run();
                }
                else if (args[0].ToLowerInvariant() == "/s" || args[0].ToLowerInvariant() == "-s")
                {

                    // Expects "product:serial". For example, "PN:SN" gives fpn "PN" and fsn "SN";
                    // any further parts are ignored, and an argument without a colon makes
                    // split[1] throw.
                    string[] split = args[1].Split(':');
                    string fpn = split[0];
                    string fsn = split[1];

                    // WSD takes the serial first and the product second.
                    WSD ws = new BRIVAZA.WSD(fsn, fpn);
                    ws.run();

                }
                else if (args[0].ToLowerInvariant() == "/u" || args[0].ToLowerInvariant() == "-u")
                {
                    if (args.Length > 1 && args[1].ToLowerInvariant() == "hpwc")
                    {
                        Utilities.user = args[1].ToLowerInvariant();
                    }
                    WSD ws = new WSD();
                    // A single space is treated as absent, like null; Environment.Exit skips the
                    // end-of-session log and the flush below.
                    if (Utilities.PCProductNumber == null || Utilities.PCSerialNumber == null || Utilities.PCProductNumber == " " || Utilities.PCSerialNumber == " ")
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Serial number or Product number do not exist in Bios...exiting", DebugLog.IndentType.None);
                        }
                        Environment.Exit(0);
                    }
                    ws.run();
                }
            }
            else
            {
                WSD ws = new WSD();
                if (Utilities.PCProductNumber == null || Utilities.PCSerialNumber == null || Utilities.PCProductNumber == " " || Utilities.PCSerialNumber == " ")
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Serial number or Product number do not exist in Bios...exiting", DebugLog.IndentType.None);
                    }
                    Environment.Exit(0);
                }
                ws.run();
            }
            // Reached only when the run returns normally.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("============End session============\r\n", DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.Flush(true);
            }
        }

        /// <summary>
        /// Logs the exception and any inner exception, flushes the debug log and ends the process
        /// with exit code 0, even after a crash. A thrown object that is not an Exception is left
        /// to the runtime.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = args.ExceptionObject as Exception;
            if (ex == null)
            {
                return;
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(ex.StackTrace, DebugLog.IndentType.None);
            }
            if (ex.InnerException != null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ex.InnerException.Message, DebugLog.IndentType.None);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ex.InnerException.StackTrace, DebugLog.IndentType.None);
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.Flush(true);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns false only when the Setup State key holds ImageState "IMAGE_STATE_COMPLETE"; a
        /// missing key or value, or any registry error, gives true.
        /// </summary>
        private static bool IsPreinstall()
        {
            try
            {
                if (Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Setup\\State") != null)
                {
                    string value = (string)Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Setup\\State").GetValue("ImageState", "");
                    if (!string.IsNullOrEmpty(value) && value == "IMAGE_STATE_COMPLETE")
                    {
                        return false;
                    }
                }
            }
            catch
            {
            }
            return true;
        }

            // Added for test multiple SN from file
        public static ArrayList readTestSNs(string filename)
        {
            // A missing file ends the process instead of returning, so the result is never null,
            // though it can be empty.
            ArrayList sns = new ArrayList();
            if (File.Exists(filename))
            {
                TextReader tr = new StreamReader(filename);
                string line = "";
                while ((line = tr.ReadLine()) != null)
                {
                    // Blank and whitespace-only lines are skipped, but kept lines are added
                    // without trimming; for example, " SN " keeps its spaces.
                    if (!String.IsNullOrEmpty(line.Trim()))
                    {
                        sns.Add(line);
                    }
                }
                tr.Close();
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Test File does not exist, exiting", DebugLog.IndentType.None);
                }
                Environment.Exit(0);
            }
            return sns;
        }
    }
}
