/*
 * Handles a local HTTP request that asks for a remote file to be downloaded, records it, and hands
 * it to a separate process built from this same assembly. Run works out which process made the
 * request and that process's parent, sets up per-user folders and logging, and then calls
 * CreateDownloadRequest to add the URL to a per-user XML data file. If no process with this
 * executable's name is running for the same user SID, Run launches one. Otherwise it sends the URL
 * to the running one over a named pipe. Failures become an "Error" status in the results; success
 * leaves the status "OK".
 */
using System.Windows.Forms;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Xml;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using SolutionsFrameworkService.ELRITRA.Utils;
using System.Security.Permissions;

namespace IXVEVO.SSF.Common
{
    public class ELRITRAController : Controller<ELRITRAParams>
    {
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlThread)]
        public override void Run()
        {
            // Results start as success and are only downgraded by the catch below, so every path
            // reaches SetResults with some status.
            ELRITRAResults results = new ELRITRAResults();
            results.Status = "OK";
            results.ErrorText = String.Empty;

            try
            {
                int explorerPID = ProcessAPI.GetExplorerPID(0);
                // The HTTP client's source port is mapped back to the process that owns that
                // socket, which identifies the local caller.
                Param.CallerPid = Winsock.MapLocalPortToProcessId(Request.RemoteEndPoint.Port);
                // When no owner is found (0), the explorer process stands in as both caller and
                // parent, so later folder and launch steps still get a real PID.
                if (Param.CallerPid == 0)
                {
                    Param.CallerPid = explorerPID;
                    Param.CallerParentPid = Param.CallerPid;
                }
                else
                {
                    Process parentProc = ProcessAPI.GetParentProcess(Param.CallerPid);
                    // If the parent cannot be found, the explorer PID looked up for the caller is
                    // used instead.
                    Param.CallerParentPid = (parentProc == null ? ProcessAPI.GetExplorerPID(Param.CallerPid) : parentProc.Id);
                    if (parentProc != null) parentProc.Dispose();
                }

                // Folders are initialised from the caller's parent, so the data file and log
                // location follow that process.
                CommonUtils.InitFolders(Param.CallerParentPid);
                DebugLog.Init("SOFTWARE\\" + CommonUtils.Set64BitPath() + "\\MellaDor\\CPSS\\ActiveCheck", CommonUtils.AppDataFolder, GetType().Name, false);

                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion.ToString() + "============");
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Request.LocalEndPoint.Port=" + Request.LocalEndPoint.Port.ToString() + "; CallerPid=" + Param.CallerPid.ToString() + "; CallerParentPid=" + Param.CallerParentPid.ToString() + "; procOwnerSID=" + CommonUtils.ProcessOwnerSID + "; appDataFolder=" + CommonUtils.AppDataFolder);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Param.RemoteFile=" + Param.RemoteFile + "; Param.FileTitle=" + Param.FileTitle + "; Param.Source=" + Param.Source + "; Param.LC=" + Param.LC + "; Param.CC=" + Param.CC);

                //try sychronously before launching dlmgr
                CreateDownloadRequest();
        
                // The executable name is taken from the assembly path by cutting after the last
                // backslash and then dropping the last four characters, for example
                // "C:\\x\\app.exe" becomes "app.exe" and then "app".
                string path = Assembly.GetExecutingAssembly().Location;
                string exeName = path.Substring(path.LastIndexOf("\\") + 1);
                exeName = exeName.Substring(0, exeName.Length - 4);

                // Only processes owned by the same user SID are counted, so another user's running
                // instance does not stop a launch for this user.
                int existingExeCount = ProcessAPI.GetProcessesCountByNameForUserSID(exeName, CommonUtils.ProcessOwnerSID);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("existingExeCount=" + existingExeCount.ToString() + "; elritraProcess=" + exeName);

                if (existingExeCount == 0)
                {
                    // The path is quoted so that spaces in it survive the launch, and the caller's
                    // parent PID is passed along with it.
                    ProcessAPI.Launch("\"" + path + "\"", Param.CallerParentPid);
                }
                else
                {
                    // A running instance is told about the new URL through the pipe. The XML entry
                    // has already been written by CreateDownloadRequest above.
                    WriteToELRITRAPipe(Param.RemoteFile);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in Run:" + e.Message + "\r\n" + e.StackTrace);
                results.Status = "Error";
                // The exception details reach the caller only when debug logging is on. Otherwise
                // the error text is just "Exception".
                results.ErrorText = "Exception" + (DebugLog.IsDebug ? e.Message + "\r\n" + e.StackTrace : String.Empty);
            }

            // Reporting runs in its own try block with an empty catch, so a failure while storing
            // results cannot escape Run.
            try
            {
                SetResults(100, DateTime.Now, results);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Returning results, Status: " + results.Status + ";ErrorText=" + results.ErrorText);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("============End session============\r\n");
            }
            catch
            {             
            }

        }

        /// <summary>
        /// Opens the pipe for writing only, waits up to timeout milliseconds for the server, and
        /// writes the string as ASCII bytes. Characters outside ASCII are encoded as '?'. A
        /// connection timeout or write error is logged and rethrown, and Run turns it into an
        /// "Error" result.
        /// </summary>
        public void WriteToELRITRAPipe(String urlRequest, int timeout = 5000)
        {
            try
            {
                using (NamedPipeClientStream np = new NamedPipeClientStream(".", CommonUtils.ELRITRAPipeName, PipeDirection.Out, PipeOptions.WriteThrough))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Connecting to server pipe");
                    np.Connect(timeout);

                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("sending " + urlRequest);
                    var buffer = Encoding.ASCII.GetBytes(urlRequest);
                    np.Write(buffer, 0, buffer.Length);
                }

            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in WriteToELRITRAPipe: " + e.Message);
                throw;
            }
        }
        
        protected override string GetKey()
        {
            // Builds the key from lowercased URL, title and source with LC and CC in between. LC
            // and CC are not lowercased, so they stay case-sensitive in the key.
            return Param.RemoteFile.ToLower() + "_" + Param.FileTitle.ToLower() + "_" + Param.LC.ToString() + "_" + Param.CC.ToString() + "_" + Param.Source.ToLower();
        }

        public string Version()
        {
            return Application.ProductVersion;
        }

        public ELRITRAController(string queryString, ICache<ScanResult> cache, HttpListenerRequest request) : base(queryString, cache, request)
        { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public void CreateDownloadRequest(ELRITRAParams inParams=null)
        {
            if (inParams == null)
                inParams = Param;
            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CreateDownloadRequest entered", DebugLog.IndentType.INDENT);
                XmlDocument doc = null;
                XmlNode root = null, filesRoot = null;
                // Folders are set up with PID 0 when Run has not already done so, which lets this
                // method be called on its own.
                if (CommonUtils.ProcessOwnerSID == null)
                {
                    CommonUtils.InitFolders(0);
                }

                if (File.Exists(CommonUtils.ELRITRADataXmlFile))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " already exists");
                    XmlUtils.LoadOrSaveXMLDoc(ref doc, CommonUtils.ELRITRADataXmlFile);

                    root = doc.DocumentElement;
                    // An existing file is expected to already contain the ELRITRAFiles node that
                    // the create branch below writes.
                    filesRoot = root.SelectSingleNode("ELRITRAFiles");
                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " doesnt exist yet, creaating new");
                    doc = new XmlDocument();
                    root = XmlUtils.AddXmlNode(ref doc, "ELRITRAData", null, doc);
                    XmlNode propNode = XmlUtils.AddXmlNode(ref doc, "Properties", null, root);

                    //write the user settings key as well
                    string sessionID = Guid.NewGuid().ToString();
                    RegistryKey rk = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath);
                    rk.SetValue("SessionID", sessionID);
                    rk.Close();
                    
                    XmlUtils.AddXmlNode(ref doc, "SessionID", sessionID, propNode);
                    XmlUtils.AddXmlNode(ref doc, "AppVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), propNode);
                    XmlUtils.AddXmlNode(ref doc, "Start", DateTime.Now.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss UTC"), propNode);
                    XmlUtils.AddXmlNode(ref doc, "Language", inParams.LC, propNode);
                    XmlUtils.AddXmlNode(ref doc, "Country", inParams.CC, propNode);
                    XmlUtils.AddXmlNode(ref doc, "FeedbackResponse", string.Empty, propNode);
                    XmlUtils.AddXmlNode(ref doc, "FeedbackComment", string.Empty, propNode);

                    filesRoot = XmlUtils.AddXmlNode(ref doc, "ELRITRAFiles", null, root);
                }

                //Search if this url exists in the database already
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Checking if passed url already exists in metadata file");
                XmlNode theNode = null;
                string remoteFileLower = inParams.RemoteFile.ToLower();
                // Only DownloadUrl children of ELRITRAFile nodes are checked, and the first match
                // ends the search.
                foreach (XmlNode urlNode in filesRoot.SelectNodes("ELRITRAFile/DownloadUrl"))
                {
                    if (urlNode.InnerText.ToLower() == remoteFileLower)
                    {
                        theNode = urlNode;
                        break;
                    }
                }
                if (theNode == null)
                {
                      if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Passed url doesnt exist in metadata file, creating new entry");
                      XmlNode file = XmlUtils.AddXmlNode(ref doc, "ELRITRAFile", string.Empty, filesRoot);
                      XmlUtils.AddXmlNode(ref doc, "CallingProcess", ProcessAPI.GetProcessNameById(inParams.CallerPid), file);                  

                      // Request may be null when the method runs outside an HTTP request, and then
                      // Browser is left empty.
                      XmlUtils.AddXmlNode(ref doc, "Browser", Request == null ? string.Empty : Request.UserAgent, file);
                      XmlUtils.AddXmlNode(ref doc, "LaunchPoint", inParams.Source, file);
                      XmlUtils.AddXmlNode(ref doc, "DownloadUrl", inParams.RemoteFile, file);
                      XmlUtils.AddXmlNode(ref doc, "FileTitle", inParams.FileTitle, file);
                      // New entries start with AttemptType and DownloadStatus set to "0".
                      XmlUtils.AddXmlNode(ref doc, "AttemptType", "0", file);
                      XmlUtils.AddXmlNode(ref doc, "DownloadStatus", "0", file);
                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Passed url already exists in metadata file, not creating new entry");
                }

                // The updated document is handed back to the same helper used for loading, with
                // the same file path. On the first call at load time the document was null.
                XmlUtils.LoadOrSaveXMLDoc(ref doc, CommonUtils.ELRITRADataXmlFile);

                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CreateDownloadRequest exiting", DebugLog.IndentType.OUTDENT);

            }
            catch (Exception)
            {

            }

        }


    }
    public class ELRITRAParams
    {
        public string RemoteFile { get; set; }
        public string FileTitle { get; set; }
        public string LC { get; set; }
        public string CC { get; set; }
        public string Source { get; set; }
        public int CallerPid { get; set; }
        public int CallerParentPid { get; set; }

        public string GetKey()
        {
            // Combines the hash codes of URL, title and source, each prefixed by a dot. A null
            // value in any of the three throws.
            return string.Format(".{0}.{1}.{2}",
                RemoteFile.GetHashCode(), FileTitle.GetHashCode(), Source.GetHashCode());
        }
    }

    public class ELRITRAResults
    {
        public string Status { get; set; }
        public string ErrorText { get; set; }
    }


}
