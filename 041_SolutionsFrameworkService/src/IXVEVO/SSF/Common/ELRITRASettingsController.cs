/*
 * Reads or writes the per-user "UserOptin" registry value for a local HTTP request and returns the
 * settings object. The constructor sets up folders and logging from the calling process. GetKey
 * and Run refuse to work, so DefaultAction is the only action that does anything.
 */
using System;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using System.IO.Pipes;
using System.Security.Permissions;
using System.Security.AccessControl;

using IXVEVO.SSF.WebService;
using IXVEVO.SSF.WebService.Models;
using SolutionsFrameworkService.ELRITRA.Utils;

namespace IXVEVO.SSF.Common
{
    public class ELRITRASettingsController : Controller<ELRITRASettings>
    {
        protected override string GetKey()
        {
            throw new NotSupportedException();
        }
        
        public override void Run()
        {
            // Answers with HTTP 404, because this controller only works through DefaultAction.
            throw new System.Web.HttpException(404, "No default action.");
        }

        public override object DefaultAction()
        {
            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Param.IsSetter=" + Param.IsSetter + "; Param.UserOptin=" + (Param.UserOptin == null ? "null" : Param.UserOptin));

                RegistryKey rk;
                // A null UserOptin throws when it is converted here. The catch below logs it and
                // the registry is left unchanged.
                if (Param.IsSetter) //we're taking the ELRITRA-specific settings and writing them to the registry, though let the FW and its other apps & controllers handle the FW settings
                {
                    using (rk = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath))
                        rk.SetValue("UserOptin", Param.UserOptin.ToString());
                }
                else //reading ELRITRA settings
                {
                    // CreateSubKey is used for reading as well, so the key is created if it is
                    // missing. A missing value reads as an empty string, and a value that is not a
                    // string fails the cast and is logged.
                    using (rk = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath))
                        Param.UserOptin = (string)rk.GetValue("UserOptin", string.Empty);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in DefaultAction of ELRITRASettingsController: " + e.Message);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("returning from DefaultAction with : Param.IsSetter=" + Param.IsSetter + "; Param.UserOptin=" + Param.UserOptin);
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("============End session============\r\n");

            // Param is returned on every path, holding either the value sent in or the value read
            // from the registry.
            return Param;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public ELRITRASettingsController(string queryString, ICache<ScanResult> cache, HttpListenerRequest request) : base(queryString, cache, request)
        {
            // Unlike Run in the download controller, there is no explorer fallback here, so an
            // unmatched port passes 0 to InitFolders.
            CommonUtils.InitFolders(Winsock.MapLocalPortToProcessId(Request.RemoteEndPoint.Port));
            DebugLog.Init("SOFTWARE\\" + CommonUtils.Set64BitPath() + "\\MellaDor\\CPSS\\ActiveCheck", CommonUtils.AppDataFolder, GetType().Name, false);

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion.ToString() + "============");
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("queryString=" + queryString);
        }
    }
    public class ELRITRASettings
    {
        public bool IsSetter { get; set; }
        public string UserOptin { get; set; }
    }
}
