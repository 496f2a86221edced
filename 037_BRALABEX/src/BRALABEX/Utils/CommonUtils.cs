using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Localization;
using BRALABEX.Utils;
using BRALABEX.View;
using BRALABEX.View.Overlays;
using BRALABEX.ViewModel;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Hp.Bridge.Client.SDKs.PerfTuneupNativeSDK;
using IXVEVO.SupportFramework.UI.ViewModel;

namespace BRALABEX.Utils
{
    /// <summary>
    /// Shared static state and helpers for the application; several static fields call the support
    /// assistant's common library while the type initializes.
    /// </summary>
    class CommonUtils
    {
        #region private props

        public static string AppName = "TalriDex";
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        // Current folder where application is located
        public static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));

        /// <summary>
        /// Used for help files
        /// </summary>
        public static string CurrentLocale = UILanguage();

        /// <summary>
        /// Formatted full path to help file direcotry
        /// </summary>
        public static string HelpPath = AppPath + "\\Resources\\HTML\\" + CurrentLocale + "\\";

        public static MainWindowVM MainVMInstance;

        public static DataReporting ReportingAgent;

        public static UserControl PreviousPage;

        public static string ExecutionStartTime;

        public static int ExecutionTimes = 0;

        public const string UrlProtocol = "talridex";

        // Defined to limit the number of Overlay instance
        public static WindowsFormsHostOverlay WindowsFormsHostOverlay = null;

        //translations
        public static Translations DORDALIOTrans = new Translations();

        #endregion private props

        #region Win32 API Declarations



        // Flags for the DPI
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
        }

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        #endregion Win32 API Declarations

        #region public methods

        /// <summary>
        /// Replacing Image.Load method, throws system/out memory excpetion
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage GetBitMapImageFrom(string src)
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(src, UriKind.RelativeOrAbsolute);
            image.EndInit();
            return image;
        }

        public static System.Windows.Controls.Image GetImageFrom(string src, int width = 0, int height = 0, int topMargin = 0, int bottomMargin = 0)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Stretch = System.Windows.Media.Stretch.UniformToFill;

            if (src.Contains(@"/"))
            {
                image.Source = GetBitMapImageFrom(src);
            }
            else
            {
                image.SetResourceReference(System.Windows.Controls.Image.SourceProperty, src);
            }

            if (width != 0)
            {
                image.Width = width;
            }

            if (height != 0)
            {
                image.Height = height;
            }

            if (topMargin != 0 || bottomMargin != 0)
            {
                image.Margin = new Thickness(0, topMargin, 0, bottomMargin);
            }

            return image;
        }

        public static UserControl GetPreviousPage()
        {
            UserControl ucPrviousPage = PreviousPage;
            // The page is handed out once; a second call returns null until it is set again.
            PreviousPage = null;
            return ucPrviousPage;
        }

        #region Protocol launch

        public static string GetUrlFromProtocolLaunch()
        {
            string[] args = Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {
                // Retrieve the parameters from the command line
                string[] protocolItems = args[1].Split(new char[] { ':' }, 2);

                // This part is arbitrary. It differentiates different protocols from each other.
                if (protocolItems[0].Trim().ToUpper() == UrlProtocol.ToUpper() && protocolItems.Length > 1)
                {
                    //Split the url string into URL request and URl param
                    string[] paramItems = protocolItems[1].Split(new Char[] { '?' }, 2);

                    if (paramItems.Length > 1)
                    {
                        //Address case sensitive Url, 
                        switch (paramItems[0].Trim().ToLower())
                        {
                            case "launch":
                                {
                                    string[] urlItems = paramItems[1].Split(new Char[] { '=' }, 2);
                                    if (urlItems.Length > 1)
                                    {
                                        // The text after "url=" is returned unchanged apart from
                                        // trimming; any other first parameter gives an empty
                                        // string.
                                        if (urlItems[0].ToLower() == "url")
                                            return urlItems[1].Trim();
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            return "";
        }

        #endregion Protocol launch

        #region Framework Common in acutual install folder

        /// <summary>
        /// Gets the vendor registry path name.
        /// </summary>
        /// <returns>Vendor folder name</returns>
        public static string GetHPPath()
        {
            // The same vendor folder name is used by every registry and path lookup that calls
            // this.
            return DORDALIOCommon.IsDORDALIO9OrHigher ? "HP" : "MellaDor";
        }

        /// <summary>
        /// Invokes methods in the DLL version of DORDALIOCommon installed by the support assistant to ensure usage of the same registry keys
        /// </summary>
        /// <typeparam name="T">Explicit type expected to be returned by the method</typeparam>
        /// <param name="className">Class name containing the method</param>
        /// <param name="methodName">Method name name to execute</param>
        /// <param name="arguments">Object containing arguments to be passed to the method</param>
        /// <returns>Result of invocation where type is of type T</returns>
        public static T InvokeHPFrameworkCommon<T>(string className, string methodName, object arguments = null)
        {
            string namespaceName = "HP.SupportFramework.Common";
            className = namespaceName + "." + className;

            string currentDir = string.Empty;
            if (DORDALIOCommon.IsDORDALIO9OrHigher)
            {
                currentDir = Directory.GetCurrentDirectory();
                // On newer support assistants the working directory is moved up one level during
                // the call and put back afterwards, also when the call throws.
                Directory.SetCurrentDirectory("..");
            }

            T result;
            try
            {
                result = (T)DynamicInvoke.Invoke(namespaceName, className, methodName, arguments, null);
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    Directory.SetCurrentDirectory(currentDir);
                }
            }

            return result;
        }

        /// <summary>
        /// Indicates if the support assistant is set for a bidirestional language
        /// </summary>
        /// <remarks>
        /// NOTE: the API does not have a true/false and there is no default value set by the api so first need to 
        /// set it to false and then check the regsitry value.
        /// </remarks>
        /// <returns>True/false indicating if the language is bidirectional</returns>
        public static bool IsBidirectionalLanguage()
        {
            bool? isb = InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsBidirectionalLanguage");

            // A null result counts as not bidirectional.
            return isb == true;
        }

        /// <summary>
        /// Gets the support assistant current locale language
        /// </summary>
        /// <returns>Support assistant locale. Default is en-US</returns>
        public static string UILanguage()
        {
            string uiLang = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguage");

            return uiLang;
        }

        /// <summary>
        /// Gets the UI language from the thread
        /// </summary>
        /// <returns>UI Language</returns>
        public static string UILanguageFromThread()
        {
            string lang = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguageFromThread");

            return lang;
        }

        #endregion Framework Common in acutual install folder

        public static double GetWindowLeft(Window window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                // Use reflection to get the field value
                var fi = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
                // When maximized, Left and Top hold the restored position, so the private actual
                // field is read instead; this relies on WPF's private field name.
                return (double)fi.GetValue(window);
            }
            else
                return window.Left;
        }

        public static double GetWindowTop(Window window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                // Use reflection to get the field value
                var fi = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);
                return (double)fi.GetValue(window);
            }
            else
                return window.Top;
        }

        public static bool IsConnectedToInternet()
        {
            var online = InternetGetConnectedState(out int desc, 0);
            return online;
        }

        public static bool UrlExists(string url)
        {
            try
            {
                // A HEAD request checks that the URL answers without fetching the body; any
                // exception, including a non-success status raised by GetResponse, returns false.
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";

                var response = request.GetResponse() as HttpWebResponse;
                bool isOk = response.StatusCode == HttpStatusCode.OK;
                response.Close();
                return isOk;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The GetScalingFactor method is a Win32 method that is based on the monitor's horizontal
        /// resolution. The following method is the recommended method for determining the current
        /// monitor's scaling factor.
        /// </summary>
        /// <returns>Monitor Scale Percentage</returns>
        public static float GetScalingFactor()
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();

            int logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            int physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            g.ReleaseHdc(desktop);
            g.Dispose();

            // Physical over logical height, for example 1440 / 1080 gives 1.333 for 133% scaling.
            float scalingFactor = ((float)physicalScreenHeight / (float)logicalScreenHeight);

            return scalingFactor;
        }

        /// <summary>
        /// Uses reflection to invoke a method within HP.SupportFramework.ServiceManager
        /// </summary>
        /// <typeparam name="T">Expected return type of the module being invoked</typeparam>
        /// <param name="methodName">Name of method to invoke</param>
        /// <param name="arguments">Object containing arguments</param>
        /// <param name="classObject">Class object where the method is defined</param>
        /// <returns>Result of method invocation</returns>
        public static T InvokeHPFrameworkServiceInterface<T>(string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            string currentDir = string.Empty;
            
            try
            {
                string nameSpace = @"HP.SupportFramework.ServiceManager";
                string className = nameSpace + @".Interfaces.ServiceInterface";

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentDir = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(@"..");
                }

                result = DynamicInvoke.Invoke(nameSpace, className, methodName, arguments, classObject);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkServiceInterface(): " + ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                // The directory is put back only if it was saved, so a failure before saving
                // leaves it unchanged.
                if (DORDALIOCommon.IsDORDALIO9OrHigher && (!string.IsNullOrEmpty(currentDir)))
                {
                    Directory.SetCurrentDirectory(currentDir);
                }
            }

            // If the call threw, result is null, so a value type T throws here.
            return (T)result;
        }

        public static string GetTheme()
        {
            string keyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes";
            string keyName = "CurrentTheme";
            string currentTheme = (string)Registry.GetValue(keyPath, keyName, string.Empty);

            // Keeps the file name without path or extension, for example
            // "C:\...\Themes\aero.theme" gives "aero"; a missing value gives an empty string.
            currentTheme = currentTheme.Split('\\').Last().Split('.').First().ToString();
            return currentTheme;
        }

        //This method indentifies if a file or folder is a symlink or not
        public static bool IsSymbolic(string path)
        {
            FileInfo pathInfo = new FileInfo(path);
            return pathInfo.Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        /// <summary>
        /// Gets the Program Files path. If the app is 32 bit and being run on a 64 bit system then 
        /// returns the Program Files (x86) path
        /// </summary>
        /// <returns>The program files path</returns>
        public static string ProgramFilesPath
        {
            get
            {
                string progFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                // On a 64-bit system a 64-bit process gets " (x86)" appended, and a 32-bit process
                // already sees the (x86) folder; on a 32-bit system the path is returned as is.
                return (DORDALIOCommon.Is64BitSystem) ? (progFiles.EndsWith("(x86)") ? progFiles : progFiles + ((DORDALIOCommon.Is64BitProcess) ? " (x86)" : "")) : progFiles;
            }
        }

        /// <summary>
        /// Writes the data to the event log
        /// </summary>
        public static void WriteEventLog(string errorCode, string UniversalTestStartTime, string UniversalTestStopTime)
        {
            string testName = "";
            string reliabilityEvent = "", firstLetter;
            string[] testType ={"Temporary Files Clean Up","Prefetch Files Clean Up",
"System Files Check","Empty Recycle Bin","Web Browser Clean Up","Disable Search Indexer","Enable Storage Sense"};
            // The first letter of the error code picks the cleanup name; an empty code throws here
            // and letters outside A to G leave the name empty.
            firstLetter = errorCode.Substring(0,1);
            switch (firstLetter)
            {
                case "A":
                    testName = testType[0];
                    break;
  
                 case "B":
                    testName = testType[1];
                    break;

                case "C":
                    testName = testType[2];
                    break;

                case "D":
                    testName = testType[3];
                    break;

                case "E":
                    testName = testType[4];
                    break;
                    
                case "F":
                    testName = testType[5];
                    break;

                case "G":
                    testName = testType[6];
                    break;
            }

            reliabilityEvent = "Command = " + Assembly.GetExecutingAssembly().Location +
                                "\nApplication = CyneVan" +
                                "\nVersion = " + AppVersion +
                                "\nSessionID = " + "" +
                                "\nTestName = " + testName +
                                "\nTestId = " + "" +
                                "\nTestVersion = " + "" +
                                "\nUniversalTestStartTime = " + UniversalTestStartTime
                                + "\nUniversalTestStopTime = " + UniversalTestStopTime +
                                "\nUniversalStartTime = " + ExecutionStartTime +
                                "\nUniversalStopTime = " + DateTime.UtcNow.ToString() +
                                "\nResult = " + "" +
                                "\nPassId = " + "" +
                                "\nFailureId = " + errorCode +
                                "\nFailureIdv2 = " + "" +
                                "\nErrorCode = " + errorCode;

            // Written as an Information entry with event id 134 under the "HPDiagnostics" source.
            EventLog.WriteEntry("HPDiagnostics", reliabilityEvent, EventLogEntryType.Information, 134, 0);
        }
        #endregion public methods

        #region private method

        public static string GetLoggedUserName()
        {
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            using (ManagementObjectCollection queryCollection = query.Get())
            {

            // First throws when the query returns no rows. With no console user, as in a remote
            // desktop session, the user running this program is taken.
            string userName = (string)queryCollection.Cast<ManagementBaseObject>().First()["UserName"] ?? Environment.UserName;
            if (userName.Contains("\\"))
            {
                userName = userName.Substring(userName.IndexOf("\\") + "\\".Length);
            }
            return userName;
            }
        }

        #endregion private method
    }
}
