/*
 * Handles a local HTTP request to start a download. It finds the calling process from the
 * request's remote port and sets up per-user folders and debug logging. It then records the
 * request URL in a per-user XML metadata file. Finally it either launches this assembly as a new
 * process or, if one is already running under the same user SID, passes the URL to it through a
 * named pipe. CreateDownloadRequest catches its own exceptions, so a metadata failure does not
 * stop the launch or pipe step. A pipe failure does turn the result into Error.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Reflection;
using System.Timers;
using System.Text;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;              // Message box
using IXVEVO.SSF.Common;
using IXVEVO.SSF.WebService.Models;
using IXVEVO.SupportFramework.Common.Utilities;

using IXVEVO.SSF.WebService;
using System.Security.Permissions;
using System.Xml;
using System.Web;
using SolutionsFrameworkService.ELRITRA.Utils;
using System.Runtime.InteropServices;

namespace SolutionsFrameworkService.ELRITRA.Models
{
    public class ELRITRAController : Controller<ELRITRAParams>
    {

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlThread)]
        public override void Run()
        {
            ELRITRAResults returnValue = new ELRITRAResults();
            returnValue.Status = "OK";
            returnValue.ErrorText = string.Empty;
            try
            {
                int callerPID = ProcessAPI.GetExplorerPID(); //if we cant get Connecting Process's PID(i.e browser's PID), just return explorer's PID as a fallback
                Param.CallerPid = Winsock.MapLocalPortToProcessId(Request.RemoteEndPoint.Port); //HC sends its port this way we identify its PID(to check whether its elevated or not)
                    // A 0 from the port lookup means no owning process was found. Both PIDs then
                    // become Explorer's, so the folder setup and the launch below still get a
                    // usable parent PID.
                    if (Param.CallerPid == 0)
                    {
                        Param.CallerPid = callerPID;
                        Param.CallerParentPid = Param.CallerPid;
                    }
                    else
                    {
                        // Otherwise the caller's parent is used. When the parent process is gone,
                        // GetExplorerPID is asked with the caller's own PID instead.
                        Process parentProcess = ProcessAPI.GetParentProcess(Param.CallerPid);
                        //if parent process doesnt exist, its parent is explorer
                        Param.CallerParentPid = (parentProcess == null) ? ProcessAPI.GetExplorerPID(Param.CallerPid) : parentProcess.Id;
                    }

                    // Folders are set up for the parent PID before anything else, because the
                    // logging setup, the metadata file and the process count below all read
                    // CommonUtils values such as AppDataFolder and ProcessOwnerSID.
                    CommonUtils.InitFolders(Param.CallerParentPid);

                    // Logging is initialised per controller type name and uses
                    // CommonUtils.AppDataFolder as its folder, so it has to follow InitFolders.
                    DebugLog.Init(@"SOFTWARE\" + CommonUtils.Set64BitPath() + @"\MellaDor\CPSS\ActiveCheck",
                                        CommonUtils.AppDataFolder,
                                        this.GetType().Name, false); //Not elevated to start out
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion.ToString() + "============", DebugLog.IndentType.NONE);
                        DebugLog.LogDebugMessage("Request.LocalEndPoint.Port=" + Request.LocalEndPoint.Port + "; CallerPid=" + Param.CallerPid + "; CallerParentPid=" + Param.CallerParentPid +
                                       "; procOwnerSID=" + CommonUtils.ProcessOwnerSID +
                                       "; appDataFolder=" + CommonUtils.AppDataFolder, DebugLog.IndentType.NONE);
                        DebugLog.LogDebugMessage("Param.RemoteFile=" + Param.RemoteFile + "; Param.FileTitle=" + Param.FileTitle +
                                                "; Param.Source=" + Param.Source + "; Param.LC=" + Param.LC + "; Param.CC=" + Param.CC, DebugLog.IndentType.NONE);

                    }
                    // The URL is recorded in the metadata file before any launch or pipe write.
                    // This call catches its own exceptions, so Run goes on even if the file cannot
                    // be written.
                    CreateDownloadRequest();

                            //now check if a process of same name as this executable already exists fro this user. If not, start a new one
                            string dllFullPath = Assembly.GetExecutingAssembly().Location;
                            // Keeps only the file name after the last backslash, e.g.
                            // 'C:\App\Tool.exe' becomes 'Tool.exe'.
                            string elritraProcess = dllFullPath.Substring(dllFullPath.LastIndexOf(@"\") + 1); //reuse same variable to avoid creating another one
                            // Drops the last four characters, so 'Tool.exe' becomes 'Tool', the
                            // process name used by the count below.
                            elritraProcess = elritraProcess.Substring(0, elritraProcess.Length - 4);
                            // Only processes of that name owned by the same user SID are counted,
                            // so another user's running instance does not stop a launch for this
                            // user.
                            int existingExeCount = ProcessAPI.GetProcessesCountByNameForUserSID(elritraProcess, CommonUtils.ProcessOwnerSID);

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("existingExeCount=" + existingExeCount + "; elritraProcess=" + elritraProcess, DebugLog.IndentType.NONE);
                            }
                            //if already exists, we just launch into a namedpipe, otherwise we start a new process
                            if (existingExeCount == 0)
                            {
                                // No instance for this user: the assembly path is started in
                                // quotes so spaces in it survive, with the caller's parent PID
                                // passed to Launch. The URL is not passed here; it sits in the
                                // metadata file written above.
                                ProcessAPI.Launch("\"" + dllFullPath + "\"", Param.CallerParentPid);
                            }
                            else
                            {
                                // An instance exists: the raw URL goes over the pipe. Connect or
                                // write failures are rethrown and land in the catch below, giving
                                // an Error result.
                                WriteToELRITRAPipe(Param.RemoteFile);
                            }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Run:" + exception.Message + "\r\n" + exception.StackTrace, DebugLog.IndentType.NONE);
                }
                returnValue.Status = "Error";
                // The client sees just 'Exception' unless debug logging is on. In that case the
                // message and stack trace are appended directly, with no separator.
                returnValue.ErrorText = "Exception" + (DebugLog.IsDebug ? exception.Message + "\r\n" + exception.StackTrace : string.Empty);
            }

            // Mandatory part;
            try
            {
                // Runs after both the success and failure paths, inside its own try whose catch
                // discards everything, so no exception leaves Run's body.
                SetResults(100, DateTime.Now, returnValue);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Returning results, Status: " + returnValue.Status + ";ErrorText=" + returnValue.ErrorText, DebugLog.IndentType.NONE);
                    DebugLog.LogDebugMessage("============End session============\r\n", DebugLog.IndentType.NONE);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends one message to the named pipe on the local machine ('.'), in write-only mode.
        /// Connect waits up to timeout milliseconds (5000 by default) and throws if no server
        /// accepts. Every exception is logged in debug mode and rethrown to the caller.
        /// </summary>
        public void WriteToELRITRAPipe(string urlRequest, int timeout = 5000)
        {
            try
            {
                // WriteThrough asks the system to bypass intermediate caches when writing to the
                // pipe.
                PipeOptions pipeOptions = PipeOptions.WriteThrough;

                using (var pipeClient = new NamedPipeClientStream(".", CommonUtils.ELRITRAPipeName, PipeDirection.Out, pipeOptions))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Connecting to server pipe", DebugLog.IndentType.NONE);
                    }
                    pipeClient.Connect(timeout); //if not able to connect, it will throw exception

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("sending " + urlRequest, DebugLog.IndentType.NONE);
                    }
                    // Encoding.ASCII turns each non-ASCII character into '?'. No length prefix or
                    // terminator is added; the message ends when the client is disposed at the end
                    // of the using block.
                    byte[] bufferUrlRequest = Encoding.ASCII.GetBytes(urlRequest);
                    pipeClient.Write(bufferUrlRequest, 0, bufferUrlRequest.Length);
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in WriteToELRITRAPipe: " + exception.Message, DebugLog.IndentType.NONE);
                }
                throw;
            }
        }

        protected override string GetKey()
        {
            return Param.RemoteFile.ToLower() + "_" + Param.FileTitle.ToLower() + "_" + Param.LC.ToString() + "_" + Param.CC.ToString() + "_" + Param.Source.ToLower();
        }

        public string Version()
        {
            // This is the product version string, which can differ from the assembly version
            // written as AppVersion in the metadata file.
            return Application.ProductVersion;
        }

        #region Initialization
        /// <summary>
        /// Passes everything to the base Controller. Folders and logging are not set up here; that
        /// only happens once Run starts.
        /// </summary>
        public ELRITRAController(string queryString, ICache<ScanResult> cache, HttpListenerRequest request) : base(queryString, cache, request) { }
        #endregion // Initialization

        /// <summary>
        /// Adds the request URL to the per-user XML metadata file, creating the file with a
        /// Properties block on first use, and then saves it. A null argument means this
        /// controller's own Param. Every exception is caught and discarded, so callers never see a
        /// failure.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public void CreateDownloadRequest(ELRITRAParams inParams = null)
        {
            // For asynchronous mode...
            if (inParams == null) inParams = this.Param;

            try
            {
                //first created a metadata to store the urls that are called via HP.ELRITRAServcie.startELRITRA
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CreateDownloadRequest entered", DebugLog.IndentType.INDENT);
                }

                XmlDocument xmlDocELRITRAData = null;
                XmlNode rootNode = null;
                XmlNode elritraFileNode = null;

                /*the HPSFService can get calls from different users, we create different folders for each user and store their calls in the respective folder*/
                if (CommonUtils.ProcessOwnerSID == null)//patch to get around a scenario where i dont call CommonUtils.initFolders during app launch on a brand new system
                {
                   CommonUtils.InitFolders();
                }
                if (File.Exists(CommonUtils.ELRITRADataXmlFile))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " already exists", DebugLog.IndentType.NONE);
                    }
                    // Loads the existing document. Its ELRITRAFiles element is the parent for any
                    // new entry added below.
                    XmlUtils.LoadOrSaveXMLDoc(ref xmlDocELRITRAData, CommonUtils.ELRITRADataXmlFile);
                    rootNode = xmlDocELRITRAData.DocumentElement;
                    elritraFileNode = rootNode.SelectSingleNode("ELRITRAFiles");
                }
                else
                {  //most of the time this is going to be the case, since we rarely have the same url
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " doesnt exist yet, creaating new", DebugLog.IndentType.NONE);
                    }
                    xmlDocELRITRAData = new XmlDocument();
                    rootNode = XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "ELRITRAData", null, xmlDocELRITRAData);
                    XmlNode propertiesNode = XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "Properties", null, rootNode);
                    // A fresh GUID session ID is written both to the registry under HKEY_USERS at
                    // CommonUtils.UserSettingsKeyPath and into the XML. This happens only when the
                    // file is created, so later requests keep the same session ID.
                    string sessionId = Guid.NewGuid().ToString();
                    using (RegistryKey userSettingsKey = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath)) userSettingsKey.SetValue("SessionID", sessionId);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "SessionID", sessionId, propertiesNode);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString(), propertiesNode);
                    // The start time is converted to UTC and formatted month first with a 24-hour
                    // clock; the letters UTC are copied literally as a suffix.
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "Start", DateTime.Now.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss UTC"), propertiesNode);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "Language", inParams.LC, propertiesNode);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "Country", inParams.CC, propertiesNode);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "FeedbackResponse", string.Empty, propertiesNode);
                    XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "FeedbackComment", string.Empty, propertiesNode);
                    elritraFileNode = XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "ELRITRAFiles", null, rootNode); //this will be added only when we create a new metadata requests file
                }
                /*we will ignore case distinction here because some browsers switch between uppercase and lowercase at times when we click Download
                 or simply click the file folder icon, etc. We observed that even a scan will have multiple entries if this check is not there
                 */
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Checking if passed url already exists in metadata file", DebugLog.IndentType.NONE);
                    }
                    XmlNode urlExists = null;
                    foreach (XmlNode downloadUrlNode in elritraFileNode.SelectNodes("ELRITRAFile/DownloadUrl"))
                    {
                        if (downloadUrlNode.InnerText.ToLower() == inParams.RemoteFile.ToLower())
                        {
                            urlExists = downloadUrlNode;
                            break;
                        }
                    }
                    if (urlExists == null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Passed url doesnt exist in metadata file, creating new entry", DebugLog.IndentType.NONE);
                        }
                        // An entry is appended only for an unseen URL. CallingProcess is looked up
                        // from CallerPid, Browser is the request's User-Agent (empty when there is
                        // no request), and AttemptType and DownloadStatus both start at '0'.
                        XmlNode elritraFileNewNode = XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "ELRITRAFile", string.Empty, elritraFileNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "CallingProcess", ProcessAPI.GetProcessNameById(inParams.CallerPid), elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "Browser", (Request == null ? string.Empty : Request.UserAgent), elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "LaunchPoint", inParams.Source, elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "DownloadUrl", inParams.RemoteFile, elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "FileTitle", inParams.FileTitle, elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "AttemptType", "0", elritraFileNewNode);
                        XmlUtils.AddXmlNode(ref xmlDocELRITRAData, "DownloadStatus", "0", elritraFileNewNode);
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Passed url already exists in metadata file, not creating new entry", DebugLog.IndentType.NONE);
                        }
                    }
                }
                // Hands the finished document back to LoadOrSaveXMLDoc for the metadata path. An
                // existing file goes through this step even when its URL was already present.
                XmlUtils.LoadOrSaveXMLDoc(ref xmlDocELRITRAData, CommonUtils.ELRITRADataXmlFile);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CreateDownloadRequest exiting", DebugLog.IndentType.OUTDENT);
                }
            }
            catch (Exception)
            {
                //we dont stop if we cant create the xml request as we can just get on with downloading the file
            }
        }



    }

}
