/*
 * Keeps a second XML file, in the same folder as the main log, in which each recorded error
 * carries its code and timing, and later copies those entries to the system event log.
 * CreateXMLLog writes an empty skeleton with one section per cleanup step. It must run before
 * AddErrorEventLog, which loads the file, appends an element under the step's section and saves
 * the whole file again. SendEventLogsFromXML streams the file and passes each error's code and
 * times to CommonUtils.WriteEventLog. DeleteXMLLog removes the file only when the registry check
 * in DetectLogging allows it.
 */
using System;
using System.Xml;

namespace BRALABEX.Utils
{
    public class HPPTUXMLEventLogging
    {
        /// <summary>
        /// Same folder as HPPTUXMLLogging's log file; only the file name below differs.
        /// </summary>
        private static string xmlLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + CommonUtils.GetHPPath() + @"\HP Support Framework\Logs\Application\CyneVan";
        private static string xmlEventLogFile = xmlLogPath + @"\BRALABEXEventLogFile.xml";


        #region --- // PUBLIC METHODS // ---      

        /// <summary>
        /// Called from HPPTUXMLLogging.AddErrorLog once the main log is saved. The new element is
        /// named after the LogType (Error or FatalError) and holds the code, the start time as
        /// given, the UTC stop time and CommonUtils.ExecutionTimes.
        /// </summary>
        public static void AddErrorEventLog(HPPTUXMLLogging.LogXMLElementName element, HPPTUXMLLogging.LogType type, string UniversalTestStartTime, HPPTUXMLLogging.LogXMLInternalCode InternalCode)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, loading the file fetches no external DTD or entity that it
            // references.
            xmldoc.XmlResolver = null;

            try
            {
                
                xmldoc.Load(xmlEventLogFile);

                // The XPath is built from the enum name, so it finds a section only if
                // CreateXMLLog wrote one with that exact name.
                XmlNode root = xmldoc.SelectSingleNode("/CyneVan-EventLog/" + element.ToString());
                XmlNode NewChild = xmldoc.CreateElement(type.ToString());
                XmlAttribute Attribute = xmldoc.CreateAttribute("InternalErrorCode");
                Attribute.Value = InternalCode.ToString();
                NewChild.Attributes.Append(Attribute);


                Attribute = xmldoc.CreateAttribute("UniversalTestStartTime");
                Attribute.Value = UniversalTestStartTime;
                NewChild.Attributes.Append(Attribute);

                Attribute = xmldoc.CreateAttribute("UniversalTestStopTime");
                // The stop time is written in the current culture's default DateTime format, so
                // its text form can differ between machines.
                Attribute.Value = System.DateTime.UtcNow.ToString();
                NewChild.Attributes.Append(Attribute);


                Attribute = xmldoc.CreateAttribute("ExecutionTime");
                Attribute.Value = CommonUtils.ExecutionTimes.ToString();
                NewChild.Attributes.Append(Attribute);

                // If the section was not found, root is null and this throws; the catch below only
                // writes a debug message, and the file is left unchanged.
                root.AppendChild(NewChild);

                // Save rewrites the whole document each time an entry is added.
                xmldoc.Save(xmlEventLogFile);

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
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlNode root = xmldoc.CreateElement("CyneVan-EventLog");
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
                xmldoc.Save(xmlEventLogFile);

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
        /// Has no try/catch, so a missing or malformed file makes Read throw to the caller.
        /// </summary>
        public static void SendEventLogsFromXML()
        {

            using (XmlTextReader reader = new XmlTextReader(xmlEventLogFile))
            {
            reader.XmlResolver = null;


            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The case-insensitive "error" match selects both Error and FatalError
                    // elements, while no section or root name contains it.
                    if (reader.Name.ToLower().Contains("error"))
                    {
                        EventLogData eventData = new EventLogData();

                        while (reader.MoveToNextAttribute())
                        {
                            // Skips any value that contains "NA" in any case and any empty value;
                            // attribute names other than the four cases below are ignored.
                            if (!reader.Value.ToUpper().Contains("NA"))
                            {
                                if (!String.IsNullOrEmpty(reader.Value))
                                {
                                    switch (reader.Name)
                                    {
                                        case "InternalErrorCode":
                                            eventData.Code = reader.Value;
                                            break;
                                        case "UniversalTestStartTime":
                                            eventData.UniversalTestStartTime = reader.Value;
                                            break;
                                        case "UniversalTestStopTime":
                                            eventData.UniversalTestStopTime = reader.Value;
                                            break;
                                        case "ExecutionTime":
                                            eventData.ExecutionTime = reader.Value;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                        }

                        // Entries without a usable code are not written. ExecutionTime is read but
                        // not passed to WriteEventLog.
                        if (!String.IsNullOrEmpty(eventData.Code))
                        {
                            CommonUtils.WriteEventLog(eventData.Code, eventData.UniversalTestStartTime, eventData.UniversalTestStopTime);
                        }
                    }
                }
            }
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
        /// Acts only when DetectLogging returns true. It then deletes the file if the folder
        /// exists, and otherwise creates the folder.
        /// </summary>
        public static void DeleteXMLLog()
        {
            try
            {

                if (DetectLogging())
                {
                    if (System.IO.Directory.Exists(xmlLogPath))
                    {
                        if (System.IO.File.Exists(xmlEventLogFile))
                        {
                            System.IO.File.Delete((xmlEventLogFile));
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
        /// Reads the Log value under HKLM Software\[Wow6432Node\]&lt;HP path&gt;\HPHCTest. Any
        /// value containing "true" in any case gives true, and an absent value gives false. Any
        /// exception gives true, including the one thrown when the key is missing, because
        /// OpenSubKey then returns null.
        /// </summary>
        private static bool DetectLogging()
        {
            Microsoft.Win32.RegistryKey regkeyHKLMMEGADIAG;
            string LogFlag = "";

            try
            {
                regkeyHKLMMEGADIAG = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + CommonUtils.GetHPPath() + @"\HPHCTest");
                using (regkeyHKLMMEGADIAG)
                {
                    LogFlag = (String)regkeyHKLMMEGADIAG.GetValue("Log");
                }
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
            catch (Exception)
            {
                return true;

            }
        }


        /// <summary>
        /// Returns "Wow6432Node\\" with its trailing separator, or "", so the key path in
        /// DetectLogging joins correctly either way.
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
        /// Treats the machine as 64-bit when a SysWOW64 copy of notepad.exe exists at the fixed C:
        /// path.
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
