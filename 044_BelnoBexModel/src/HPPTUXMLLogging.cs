/*
 * Keeps a small XML error log in a fixed folder under the machine-wide application data directory.
 * CreateXMLLog writes a fresh document whose root holds one PrintSpooler element, AddErrorLog
 * loads that file and appends an error element to the matching section, and ReadXML streams it
 * back into a numbered text summary while reporting each code through ReportingAgent. The file
 * must therefore exist with its section element before AddErrorLog can add anything. DeleteXMLLog
 * removes the file only when a registry value enables logging; the registry path takes a
 * Wow6432Node segment when a 32-bit system folder is found.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text;
using IXVEVO.SupportFramework.Common;
using System.Xml;
using static BelnoBex.Model.CommonUtils;
using System.Xml.Schema;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.ExceptionHandler;
using IXVEVO.SupportFramework.Common.Utilities;

namespace BelnoBex.Model
{
    public class HPPTUXMLLogging
    {
        /// <summary>
        /// Both paths are static and shared by every method, so all callers read and write the same
        /// single file.
        /// </summary>
        static string xmlLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Support Framework\Logs\Application\BelnoBex";
        static string xmlLogFile = xmlLogPath + @"\BelnoBexLogFile.xml";

        /// <summary>
        /// Each name becomes the element name of a logged entry; ReadXML picks entries whose name
        /// contains "error", which both members do.
        /// </summary>
        public enum LogType
        {
            Error,
            FatalError
        };

        /// <summary>
        /// Each name is a child element of the root, and AddErrorLog finds its section by selecting
        /// this name under the root.
        /// </summary>
        public enum LogXMLElementName
        {
            PrintSpooler
        };

        public enum LogXMLInternalErrorCode
        {
            A0
        };
        
        /// <summary>
        /// Any failure, such as a missing file or a section element that is not in the document (a
        /// null node makes AppendChild throw), is caught and only written to the debug log, so the
        /// entry is lost silently.
        /// </summary>
        public static void AddErrorLog(LogXMLElementName element, LogType type, string message, string recomendation, LogXMLInternalErrorCode internalCode)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, loading does not fetch external resources the file may reference.
            xDoc.XmlResolver = null;
            try
            {
                
                xDoc.Load(xmlLogFile);

                XmlNode tu7Node = xDoc.SelectSingleNode(@"/BelnoBex-Log/" + element);
                XmlNode myNode = xDoc.CreateElement(type.ToString());
                
                XmlAttribute internalErrCode = xDoc.CreateAttribute("internalErrorCode");
                internalErrCode.Value = internalCode.ToString();
                myNode.Attributes.Append(internalErrCode);

                XmlAttribute rcmmndation = xDoc.CreateAttribute("recomendation");
                rcmmndation.Value = recomendation;
                myNode.Attributes.Append(rcmmndation);

                XmlAttribute msg = xDoc.CreateAttribute("message");
                msg.Value = message;
                myNode.Attributes.Append(msg);

                tu7Node.AppendChild(myNode);

                // The whole document is rewritten on every call, so the cost grows with the number
                // of entries already logged.
                xDoc.Save(xmlLogFile);
            }
            catch (Exception exercp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in DetectLogging(): " + Environment.NewLine + exercp.ToString());
            }
        }

        public static void CreateXMLLog()
        {
            try
            {
                
                XmlDocument xDoc = new XmlDocument();
                // Building a new document and saving it replaces any existing log, dropping
                // earlier entries.
                XmlNode root = xDoc.CreateElement("BelnoBex-Log");

                xDoc.AppendChild(root);

                XmlNode tu7Node = xDoc.CreateElement(LogXMLElementName.PrintSpooler.ToString());

                root.AppendChild(tu7Node);

                CreateXMLLogDirectory();
                xDoc.Save(xmlLogFile);
            }
            catch (Exception exercp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in CreateXMLLog: " + Environment.NewLine + exercp.ToString());
            }
        }

        /// <summary>
        /// Exceptions from reading, such as a missing file, reach the caller; the finally block
        /// only closes the reader.
        /// </summary>
        public static string ReadXML(int executionTime)
        {
            XmlTextReader textReader = new XmlTextReader(xmlLogFile);
            textReader.DtdProcessing = DtdProcessing.Ignore;
            textReader.XmlResolver = null;
            StringBuilder str = new StringBuilder("");
            int errorCounter = 0;
            try
            {
                // Read until end of file
                while (textReader.Read())
                {
                    XmlNodeType nType = textReader.NodeType;

                    // If node type is an element
                    if (nType == XmlNodeType.Element && textReader.Name.ToLower().Contains("error"))
                    {
                        errorCounter++;

                        str.Append("\n");
                        str.Append(errorCounter + ". ");
                        // Attributes come back in the order AddErrorLog appended them, so the code
                        // is written before the recommendation. For an Error with code A0 and
                        // recommendation "Restart", the entry reads "\n1. [A0] - Restart." and
                        // executionTime 5 tracks " 5-[A0]".
                        while (textReader.MoveToNextAttribute())
                        {
                            if (textReader.Name == "internalErrorCode")
                            {
                                str.Append("[" + textReader.Value + "]");
                                // Any code containing "NA", in any case, is kept in the text but
                                // not tracked.
                                if (!textReader.Value.ToUpper().Contains("NA"))
                                    ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p2, " " + executionTime + "-[" + textReader.Value + "]");
                            }
                            else if (textReader.Name == "recomendation" && textReader.Value != "")
                                str.Append(" - " + textReader.Value + ".");
                        }
                    }
                }
            }
            finally
            {
                textReader.Close();
            }
            return str.ToString();
        }

        private static void CreateXMLLogDirectory()
        {
            try
            {
                // The log file is saved straight into this folder, so it has to exist before
                // CreateXMLLog saves.
                if (!System.IO.Directory.Exists(xmlLogPath))
                {
                    System.IO.Directory.CreateDirectory(xmlLogPath);
                }
            }
            catch (Exception exercp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in CreateXMLLogDirectory(): " + Environment.NewLine + exercp.ToString());
            }
        }

        public static void DeleteXMLLog()
        {
            try
            {
                // When logging is not enabled in the registry, the existing log file is left in
                // place.
                if (DetectLogging())
                {
                    if (System.IO.Directory.Exists(xmlLogPath))
                    {
                        if (System.IO.File.Exists(xmlLogFile))
                        {
                            System.IO.File.Delete(xmlLogFile);
                        }
                    }
                    else
                    {
                        // When the folder is missing there is no file to delete, so the folder is
                        // created instead.
                        System.IO.Directory.CreateDirectory(xmlLogPath);
                    }
                }
            }
            catch (Exception exercp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in DeleteXMLLogDirectory(): " + Environment.NewLine + exercp.ToString());
            }
        }

        private static bool DetectLogging()
        {
            try
            {
                string value;
                // If the subkey does not exist, key is null and GetValue throws, which sends
                // control to the catch that returns true.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\RenreNor"))
                    value = (string)key.GetValue("Log");
                if (value == null)
                {
                    return false;
                }
                else
                {
                    // Any value containing "true" in any case enables logging, for example "True"
                    // or "TRUE".
                    if (value.ToLower().Contains("true"))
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
                // Any failure while reading the key is treated as logging being enabled.
                return true;
            }
        }

        #region 64 Bit Support
        /*
            added code to validate the OS architecture 
            Returns a string wow6432Node if x64 , skip if x32
        */
        private static string Set64BitPath()
        {
            try
            {
                string bit64Path = "";
                
                if (Is64BitSystem() == true)
                {
                    // The returned segment is placed straight after "Software\" to build the
                    // registry key path.
                    bit64Path = "Wow6432Node\\";

                }

                return bit64Path;
            }
            catch (Exception exercp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in Set64BitPath(): " + Environment.NewLine + exercp.ToString());

                // On an exception the 32-bit path is used.
                return "";
            }
        }

        /*
          Validates if the system is 64 bit or not.
         */
        private static bool Is64BitSystem()
        {
            // The test depends only on this one file existing on the C drive, so a system
            // installed on another drive gives false.
            if (File.Exists(@"c:\windows\syswow64\notepad.exe"))
            {

                return true;
            }
            return false;

        }
        #endregion //64 Bit
    }
}
