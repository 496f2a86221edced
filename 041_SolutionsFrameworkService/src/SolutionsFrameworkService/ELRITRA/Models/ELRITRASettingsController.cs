/*
 * Reads or writes a per-user opt-in value in the registry in answer to a local HTTP request. The
 * constructor maps the request's remote port to a process ID, sets up folders for it and starts
 * debug logging. DefaultAction then stores UserOptin under HKEY_USERS at
 * CommonUtils.UserSettingsKeyPath when IsSetter is true, or loads it into Param otherwise, and
 * returns Param either way.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using SolutionsFrameworkService.ELRITRA.Utils;
using Microsoft.Win32;
using System.Management;
using System.Net;
using IXVEVO.SupportFramework.Common;
using System.Security.Permissions;
using System.Web;

namespace SolutionsFrameworkService.ELRITRA.Models
{
    public class ELRITRASettingsController : Controller<ELRITRASettings>
    {
        protected override string GetKey()
        {
            throw new NotSupportedException();
        }
        public override void Run()
        {
            // Run answers 404 and GetKey throws, so this controller only works through
            // DefaultAction.
            throw new HttpException(404, "No default action.");
        }

        public override object DefaultAction()
        {
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Param.IsSetter=" + Param.IsSetter + "; Param.UserOptin=" + (Param.UserOptin == null ? "null" : Param.UserOptin), DebugLog.IndentType.NONE); }
                if (Param.IsSetter)
                {
                    // A null UserOptin makes ToString throw. The catch below logs it and the
                    // registry is left unchanged.
                    using (RegistryKey key = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath)) { key.SetValue("UserOptin", Param.UserOptin.ToString()); }
                }
                else
                {
                    // An absent value reads as an empty string. A non-string value makes the cast
                    // throw, and UserOptin then keeps whatever it held before.
                    using (RegistryKey key = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath)) { Param.UserOptin = (string)key.GetValue("UserOptin", string.Empty); }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in DefaultAction of ELRITRASettingsController: " + e.Message, DebugLog.IndentType.NONE); }
            }
            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("returning from DefaultAction with : Param.IsSetter=" + Param.IsSetter + "; Param.UserOptin=" + Param.UserOptin, DebugLog.IndentType.NONE); 
            DebugLog.LogDebugMessage("============End session============\r\n", DebugLog.IndentType.NONE);
            }
            return Param;
        }
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public ELRITRASettingsController(string queryString, ICache<ScanResult> cache, HttpListenerRequest request) : base(queryString, cache, request)
        {
            // A port lookup that yields 0 is passed to InitFolders as it is, with no Explorer
            // fallback as in ELRITRAController.Run.
            CommonUtils.InitFolders(Winsock.MapLocalPortToProcessId(Request.RemoteEndPoint.Port));

            DebugLog.Init(@"SOFTWARE\" + CommonUtils.Set64BitPath() + @"\MellaDor\CPSS\ActiveCheck",
                                        CommonUtils.AppDataFolder,
                                        this.GetType().Name,false);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion.ToString() + "============", DebugLog.IndentType.NONE);
                DebugLog.LogDebugMessage("queryString=" + queryString, DebugLog.IndentType.NONE);
            }

        }

    }
}
