/*
 * Keeps the main XML error log for the cleanup steps and reads it back both for the user and for
 * the usage counters. CreateXMLLog writes a skeleton with one section per LogXMLElementName
 * member. AddErrorLog appends an Error or FatalError element with code, recommendation and message
 * to a section, and after saving it copies the entry into the event-log file through
 * HPPTUXMLEventLogging. ReadXML turns the entries into numbered text, registers each code with the
 * reporting agent as a p6 counter and passes code and recommendation pairs to a StateDataHandler.
 * ExecutionResult reduces the file to 0 or 1.
 */
using System;
using System.Text;
using System.Xml;

namespace BRALABEX.Utils
{
    public class HPPTUXMLLogging
    {
        /// <summary>
        /// Same folder as HPPTUXMLEventLogging's file, so both create and check the same directory.
        /// </summary>
        private static string xmlLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + CommonUtils.GetHPPath() + @"\HP Support Framework\Logs\Application\CyneVan";
        private static string xmlLogFile = xmlLogPath + @"\BRALABEXLogFile.xml";

        /// <summary>
        /// Member names become element names; both contain "error", which is the only test the
        /// readers use to find entries.
        /// </summary>
        public enum LogType
        {
            Error,
            FatalError
        }

        /// <summary>
        /// Member names become section element names in both XML files; CreateXMLLog in each class
        /// writes all seven, so a new member needs a matching line in both.
        /// </summary>
        public enum LogXMLElementName
        {
            TemporaryFiles,
            PrefetchFiles,
            SystemFileCheck,
            RecycleBin,
            WebBrowserCleanUp,
            DisableSerchIndexing,
            EnableStorageSense
        }

        /// <summary>
        /// Stored by name in the internalErrorCode attribute; none of these names contains "NA",
        /// the text the readers use to skip a code.
        /// </summary>
        public enum LogXMLInternalCode
        {
            A0,
            A1,
            A2,
            A3,
            B0,
            B1,
            B2,
            B3,
            C0,
            C1,
            C2,
            C3,
            D0,
            D1,
            D2,
            D3,
            E0,
            E1,
            E2,
            E3,

            EA0,
            EA1,
            EA2,
            EA3,
            EB0,
            EB1,
            EB2,
            EB3,
            EB01,
            EB02,
            EB03,
            EC0,
            EC1,
            EC2,
            EC3,
            EC01,
            EC02,
            EC03,

            F0,
            F1,
            F2,
            F3,
            G0,
            G1,
            G2,
            G3
        }

        #region --- // PUBLIC METHODS // ---

        /// <summary>
        /// The code attribute here is "internalErrorCode", lowercase, while the event file uses
        /// "InternalErrorCode"; each reader matches its own spelling exactly.
        /// </summary>
        public static void AddErrorLog(HPPTUXMLLogging.LogXMLElementName element, HPPTUXMLLogging.LogType type, string message, string recomendation, HPPTUXMLLogging.LogXMLInternalCode internalCode, string UniversalTestStartTime)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;

            try
            {
                // Load fails if CreateXMLLog has not run. The catch then only writes a debug
                // message, and no event-log entry is added either.
                xmldoc.Load(xmlLogFile);

                XmlNode root = xmldoc.SelectSingleNode("/CyneVan-Log/" + element.ToString());
                XmlNode NewChild = xmldoc.CreateElement(type.ToString());
                XmlAttribute Attribute = xmldoc.CreateAttribute("internalErrorCode");
                Attribute.Value = internalCode.ToString();
                NewChild.Attributes.Append(Attribute);

                Attribute = xmldoc.CreateAttribute("recomendation");
                Attribute.Value = recomendation;
                NewChild.Attributes.Append(Attribute);

                Attribute = xmldoc.CreateAttribute("message");
                Attribute.Value = message;
                NewChild.Attributes.Append(Attribute);

                root.AppendChild(NewChild);
                xmldoc.Save(xmlLogFile);

                // Runs only after the main log is saved, because any earlier exception jumps to
                // the catch.
                HPPTUXMLEventLogging.AddErrorEventLog(element, type, UniversalTestStartTime, internalCode);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception in DetectLogging(): " + Environment.NewLine + ex.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Creates XML Log FIle path and also the XML Log File.
        /// </summary>
        public static void CreateXMLLog()
        {
            // Replaces any existing log with an empty skeleton, which drops earlier entries; the
            // folder is created just before Save.
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlNode root = xmldoc.CreateElement("CyneVan-Log");
                xmldoc.AppendChild(root);
                XmlNode child;

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.TemporaryFiles.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.PrefetchFiles.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.RecycleBin.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.DisableSerchIndexing.ToString());
                root.AppendChild(child);

                child = xmldoc.CreateElement(HPPTUXMLLogging.LogXMLElementName.EnableStorageSense.ToString());
                root.AppendChild(child);

                CreateXMLLogDirectory();
                xmldoc.Save(xmlLogFile);

            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception in CreateXMLLog: " + Environment.NewLine + ex.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Builds the text shown for the errors: two entries, A1 with recommendation "x" and B2
        /// with none, give "\n1. [A1] - x.\n2. [B2]". The code comes first because AddErrorLog
        /// writes that attribute first. The message attribute is not read, and a missing or
        /// malformed file makes Read throw to the caller.
        /// </summary>
        public static string ReadXML(int executionTime, StateDataHandler sdHandler)
        {
            using (XmlTextReader reader = new XmlTextReader(xmlLogFile))
            {
            reader.XmlResolver = null;
            StringBuilder strDescription = new StringBuilder("");
            int iErrorCounter = 0;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.ToLower().Contains("error"))
                    {
                        iErrorCounter++;
                        strDescription.Append("\n");
                        strDescription.Append(iErrorCounter.ToString() + ". ");

                        CustomMessage customMsg = new CustomMessage();

                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.Name == "internalErrorCode")
                            {
                                strDescription.Append("[" + reader.Value + "]");
                                if (!reader.Value.ToUpper().Contains("NA"))
                                {
                                    // Records the code as a p6 counter: an executionTime of 42 and
                                    // code C1 give the desc " 42-[C1]", which DataReporting later
                                    // sends as "p6: 42-[C1]".
                                    CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p6, " " + executionTime.ToString() + "-[" + reader.Value + "]");
                                    customMsg.code = reader.Value;
                                }
                            }
                            else if (reader.Name == "recomendation" && reader.Value != "")
                            {
                                strDescription.Append(" - " + reader.Value + ".");
                                customMsg.message = reader.Value;
                            }
                        }

                        // A custom message is added only when both a code without "NA" and a
                        // non-empty recommendation were found for this entry.
                        if (!String.IsNullOrEmpty(customMsg.code) && !String.IsNullOrEmpty(customMsg.message))
                        {
                            sdHandler.AddCustomMessage(customMsg.code, customMsg.message);
                        }

                    }

                }
            }

            return strDescription.ToString();
            }
        }

        /// <summary>
        /// Returns 0 when the file holds no Error or FatalError element and 1 otherwise; a missing
        /// file makes Read throw.
        /// </summary>
        public static int ExecutionResult()
        {
            using (XmlTextReader reader = new XmlTextReader(xmlLogFile))
            {
            reader.XmlResolver = null;
            int iErrorCounter = 0;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.ToLower().Contains("error"))
                    {
                        iErrorCounter++;
                    }

                }
            }

            if (iErrorCounter == 0)
            {
                return 0;
            }
            return 1;
            }
        }



        #endregion


        #region --- // PRIVATE METHODS // ---

        private static void CreateXMLLogDirectory()
        {
            try
            {
                if (!System.IO.Directory.Exists(xmlLogPath))
                {
                    System.IO.Directory.CreateDirectory(xmlLogPath);
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception in CreateXMLLogDirectory(): " + Environment.NewLine + ex.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }

        }

        /// <summary>
        /// Acts only when DetectLogging returns true. It then deletes the log if the folder exists,
        /// and otherwise creates the folder.
        /// </summary>
        public static void DeleteXMLLog()
        {
            try
            {

                if (DetectLogging())
                {
                    if (System.IO.Directory.Exists(xmlLogPath))
                    {
                        if (System.IO.File.Exists(xmlLogFile))
                        {
                            System.IO.File.Delete((xmlLogFile));
                        }
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(xmlLogPath);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception in DeleteXMLLogDirectory(): " + Environment.NewLine + ex.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }

        }


        /// <summary>
        /// Returns true for a Log value containing "true" in any case, false when the value is
        /// absent or holds other text, and true on any exception, such as a missing key.
        /// </summary>
        private static bool DetectLogging()
        {
            Microsoft.Win32.RegistryKey regkeyHKLMMEGADIAG;
            string LogFlag = "";

            try
            {
                using (regkeyHKLMMEGADIAG = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + CommonUtils.GetHPPath() + @"\HPHCTest"))
                {
                LogFlag = (String)regkeyHKLMMEGADIAG.GetValue("Log");
                if (LogFlag == null)
                {
                    return false;
                }
                else if (LogFlag.ToLower().Contains("true"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
                }
            }
            catch (Exception)
            {
                return true;

            }
        }

        /// <summary>
        /// Returns "Wow6432Node\\" on machines Is64BitSystem treats as 64-bit, and "" otherwise.
        /// </summary>
        private static string Set64BitPath()
        {
            try
            {
                string path64 = "";
                if (Is64BitSystem())
                {
                    path64 = "Wow6432Node\\";

                }
                return path64;
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception in Set64BitPath(): " + Environment.NewLine + ex.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                return "";
            }
        }

        /// <summary>
        /// Judges the machine by whether the fixed SysWOW64 notepad.exe path exists.
        /// </summary>
        private static bool Is64BitSystem()
        {
            if (System.IO.File.Exists(@"c:\windows\syswow64\notepad.exe"))
            {
                return true;
            }
            return false;
        }

        #endregion


    }

}
