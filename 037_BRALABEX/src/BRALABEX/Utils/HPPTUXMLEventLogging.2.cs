/*
 * Keeps a per-machine XML file of error events under the common application data folder and later
 * forwards its entries to the event log through CommonUtils.WriteEventLog. CreateXMLLog writes a
 * fresh file with a root element and seven empty section elements. AddErrorEventLog must run after
 * it, since it appends a child only under a section that already exists. SendEventLogsFromXML
 * streams the file and writes one event for each error element that carries a code. DeleteXMLLog
 * removes the file only when a registry value turns logging on.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;
using static BRALABEX.Utils.HPPTUXMLLogging;

namespace BRALABEX.Utils
{
    public class HPPTUXMLEventLogging
    {
        /// <summary>
        /// Built once from the common application data folder; every file operation in the class
        /// happens under this folder.
        /// </summary>
        private static string xmlLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + CommonUtils.GetHPPath() + @"\HP Support Framework\Logs\Application\" + "CyneVan";
        private static string xmlEventLogFile = xmlLogPath + "\\BRALABEXEventLogFile.xml";


        /// <summary>
        /// Adds a child element named after type, with four attributes: the code, the given start
        /// time, the UTC time of this call, and CommonUtils.ExecutionTimes.
        /// </summary>
        public static void AddErrorEventLog(LogXMLElementName element, LogType type, string UniversalTestStartTime, LogXMLInternalCode InternalCode)
        {
            XmlDocument xDoc = new XmlDocument();

            try
            {
                // Load throws when the file is missing, so an entry is added only after
                // CreateXMLLog has written the file; otherwise the catch logs and nothing is
                // saved.
                xDoc.Load(xmlEventLogFile);

                // SelectSingleNode returns null for a section not in the file, and AppendChild
                // below then throws into the catch.
                XmlNode node = xDoc.SelectSingleNode("/CyneVan-EventLog/" + element.ToString());

                XmlNode subNode = xDoc.CreateElement(type.ToString());

                XmlAttribute xAtr = xDoc.CreateAttribute("InternalErrorCode");
                xAtr.Value = InternalCode.ToString();
                subNode.Attributes.Append(xAtr);

                xAtr = xDoc.CreateAttribute("UniversalTestStartTime");
                xAtr.Value = UniversalTestStartTime;
                subNode.Attributes.Append(xAtr);

                xAtr = xDoc.CreateAttribute("UniversalTestStopTime");
                // ToString without a format uses the current culture, so the stored text follows
                // the machine's date settings.
                xAtr.Value = DateTime.UtcNow.ToString();
                subNode.Attributes.Append(xAtr);

                xAtr = xDoc.CreateAttribute("ExecutionTime");
                xAtr.Value = CommonUtils.ExecutionTimes.ToString();
                subNode.Attributes.Append(xAtr);

                node.AppendChild(subNode);

                // The whole document is rewritten on each call.
                xDoc.Save(xmlEventLogFile);
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in DetectLogging(): " + Environment.NewLine + exc.ToString(), DebugLog.IndentType.None);
            }
        }

        public static void CreateXMLLog()
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();

                // This root name must match the XPath prefix used by AddErrorEventLog.
                XmlNode parentNode = xDoc.CreateElement("CyneVan-EventLog");

                xDoc.AppendChild(parentNode);

                XmlNode childNode = xDoc.CreateElement(LogXMLElementName.TemporaryFiles.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.PrefetchFiles.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.SystemFileCheck.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.RecycleBin.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.WebBrowserCleanUp.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.DisableSerchIndexing.ToString());
                parentNode.AppendChild(childNode);
                childNode = xDoc.CreateElement(LogXMLElementName.EnableStorageSense.ToString());
                parentNode.AppendChild(childNode);

                // Runs before Save, which cannot write into a folder that does not exist.
                CreateXMLLogDirectory();

                // Save replaces any existing file, so earlier entries are discarded.
                xDoc.Save(xmlEventLogFile);
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in CreateXMLLog: " + Environment.NewLine + exc.ToString(), DebugLog.IndentType.None);
            }
        }

        public static void SendEventLogsFromXML()
        {
            // There is no try, so a missing file throws to the caller; the reader is closed
            // when reading ends.
            using (XmlTextReader reader = new XmlTextReader(xmlEventLogFile))
            {
            // With no resolver, external entities or DTDs referenced by the file are not fetched.
            reader.XmlResolver = null;

            int totalErrorCount = 0;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        // Matches any element whose name contains error in any letter case; none
                        // of the seven section names do.
                        if (reader.Name.ToLower().Contains("error"))
                        {
                            totalErrorCount++;

                            EventLogData eventLogData = new EventLogData();

                            while (reader.MoveToNextAttribute())
                            {
                                // Values that contain NA in any letter case, or are empty, are
                                // skipped, so such an attribute leaves its field unset.
                                if (!reader.Value.ToUpper().Contains("NA") && reader.Value != "")
                                {
                                    switch (reader.Name)
                                    {
                                        case "InternalErrorCode":
                                            eventLogData.Code = reader.Value;

                                            break;

                                        case "UniversalTestStartTime":
                                            eventLogData.UniversalTestStartTime = reader.Value;
                                            break;

                                        case "UniversalTestStopTime":
                                            eventLogData.UniversalTestStopTime = reader.Value;
                                            break;

                                        // ExecutionTime is kept in the record, but only the code
                                        // and the two times are written out below.
                                        case "ExecutionTime":
                                            eventLogData.ExecutionTime = reader.Value;
                                            break;
                                    }
                                }
                            }
                            // An element without a usable code produces no event.
                            if (!string.IsNullOrEmpty(eventLogData.Code))
                            {
                                CommonUtils.WriteEventLog(eventLogData.Code, eventLogData.UniversalTestStartTime, eventLogData.UniversalTestStopTime);
                            }
                        }
                        break;
                }
            }
            }
        }

        private static void CreateXMLLogDirectory()
        {
            try
            {
                if (!Directory.Exists(xmlLogPath))
                {
                    Directory.CreateDirectory(xmlLogPath);
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in CreateXMLLogDirectory(): " + Environment.NewLine + exc.ToString(), DebugLog.IndentType.None);
            }
        }

        public static void DeleteXMLLog()
        {
            try
            {
                // The file is touched only when the registry turns logging on, or when that check
                // throws.
                if (DetectLogging())
                {
                    //check if log directory exists
                    if (Directory.Exists(xmlLogPath))
                    {
                        if (File.Exists(xmlEventLogFile))
                        {
                            File.Delete(xmlEventLogFile);
                        }
                    }
                    else
                    {
                        //no log directory yet, so create it
                        Directory.CreateDirectory(xmlLogPath);
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in DeleteXMLLogDirectory(): " + Environment.NewLine + exc.ToString(), DebugLog.IndentType.None);
            }
        }

        private static bool DetectLogging()
        {
            try
            {
                // OpenSubKey returns null when the key is absent; the GetValue call then throws
                // and the catch returns true.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + CommonUtils.GetHPPath() + "\\HPHCTest");

                // The cast throws for a non-string value such as a DWORD, which also ends in the
                // catch returning true.
                string logtest = (string)key.GetValue("Log");
                if (logtest == null)
                {
                    return false;
                }
                else
                {
                    // Case-insensitive substring test, so True or TRUE both enable logging.
                    if (logtest.ToLower().Contains("true"))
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
                // Any failure here counts as logging enabled.
                return true;
            }
        }

        private static string Set64BitPath()
        {
            try
            {
                string result = "";
                if (Is64BitSystem())
                {
                    // The trailing backslash lets callers append the next path segment directly.
                    result = @"Wow6432Node\";
                }
                return result;
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in Set64BitPath(): " + Environment.NewLine + exc.ToString(), DebugLog.IndentType.None);
                return "";
            }
        }

        private static bool Is64BitSystem()
        {
            // The presence of the SysWOW64 copy of Notepad is taken as a sign of a 64-bit system.
            return File.Exists(@"c:\windows\syswow64\notepad.exe");
        }
    }
}
