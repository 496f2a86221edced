/*
 * Exposes the results held in CommonUtils.NetworkCheckObj as display strings, flags and Visibility
 * values for a WPF network status view, and offers commands that open system panels, the router
 * page or local help topics. Every getter reads the shared diagnostic object anew on each call.
 * When that object is null a fixed literal is returned; when a field is empty, a translated
 * unavailable text or an empty string is returned. Many getters also record a tracking code, so
 * each binding read adds a record. The constructor wires the commands and seeds the test URL list,
 * which TestURL grows after a passing test.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Controls;
using HPNetworkCheck.Models;
using IXVEVO.SupportFramework.UI.ViewModel;
using System.IO;
using IXVEVO.SupportFramework.Localization;

namespace HPNetworkCheck.ViewModels
{
	/// <summary>
	/// Holds no copy of the diagnostic data. Only the URL list, the selected URL, the test result
	/// and the ready flag live in fields, and only those raise change notifications.
	/// </summary>
	public class NetworkStatusVM : ViewModelBase
	{
		/// <summary>
		/// Each command property is assigned once in the constructor, wrapping the matching public
		/// handler below through RelayCommand.
		/// </summary>
		public ICommand connnectToNetworkCommand { get; set; }
        public ICommand manageWirelessCommand { get; set; }
        public ICommand adapterSettingsCommand { get; set; }
        public ICommand changeFirewallCommand { get; set; }
        public ICommand windowsWNSCCommand { get; set; }
        public ICommand configureRouterCommand { get; set; }
        public ICommand resetRouterModemCommand { get; set; }
        public ICommand contactRouterCompanyCommand { get; set; }
        public ICommand testURLCommand { get; set; }
        public ICommand contactISPCommand { get; set; }

        /// <summary>
        /// Returns a fixed literal when no diagnostic object is set; otherwise passes the stored
        /// name through unchanged, with no unavailable text and no tracking.
        /// </summary>
        public String ComputerName { get { return CommonUtils.NetworkCheckObj == null ? "THISISALONGCOMPUTERNAME" : CommonUtils.NetworkCheckObj.ComputerName; } }
        public String IPAddress
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "255.255.255.255";

                // An empty or null address records code 50 and shows the translated unavailable
                // text; a present one records 60. Because the code is recorded inside the getter,
                // every read of the property records it again.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.IPAddress))
                {
                    CommonUtils.ReportingAgent.addTracking(50);
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(60);
                    return CommonUtils.NetworkCheckObj.IPAddress;
                }
            }
        }

        public String Networktype
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "Wireless";

                // Maps each connection type to its translated label and its own tracking code; any
                // other value returns an empty string and records nothing.
                switch (CommonUtils.NetworkCheckObj.NetworkType)
                {
                    case HPNetworkCheck.Models.NetworkDiag.connectionType.Wired:
                        CommonUtils.ReportingAgent.addTracking(51);
                        return Translations.Instance.GetTranslationFromKey("NC_Information_Connection_TypeWired");
                    case HPNetworkCheck.Models.NetworkDiag.connectionType.Wireless:
                        CommonUtils.ReportingAgent.addTracking(52);
                        return Translations.Instance.GetTranslationFromKey("NC_Information_Connection_TypeWireless");
                    case HPNetworkCheck.Models.NetworkDiag.connectionType.Disconnected:
                        CommonUtils.ReportingAgent.addTracking(61);
                        return Translations.Instance.GetTranslationFromKey("NC_Information_Connection_TypeDisconnected");
                    default:
                        return "";
                }
            }
        }

        public String SignalStrength
        {
            get
            {

                if (CommonUtils.NetworkCheckObj == null)
                    return "100%";

                // A strength of zero is treated as no signal: it records 70 and shows the
                // unavailable text. The same zero test also decides SSID and Security below.
                if (CommonUtils.NetworkCheckObj.SignalStrength == 0)
                {
                    CommonUtils.ReportingAgent.addTracking(70);
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
                }

                // Records 70 plus the strength divided by ten. For an integer strength of 45 that
                // is 70 + 4 = 74, so each ten-point band gets its own code, and 100 gives 80.
                CommonUtils.ReportingAgent.addTracking(70 + CommonUtils.NetworkCheckObj.SignalStrength / 10);
                return CommonUtils.NetworkCheckObj.SignalStrength.ToString() + "%";
            }
        }

        public String Adapter
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "if the adapter name is very long it should wrap";

                // Unlike the neighbouring getters, this one records no tracking code.
                return !string.IsNullOrEmpty(CommonUtils.NetworkCheckObj.Adapter) ? CommonUtils.NetworkCheckObj.Adapter : Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
            }
        }

        public String MacId
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "00:00:00:00:00:00";

                // An empty MAC address records 63 and a present one records 53.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.MacAddress))
                {
                    CommonUtils.ReportingAgent.addTracking(63);
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(53);
                    return CommonUtils.NetworkCheckObj.MacAddress;
                }
            }
        }

        public String RouterName
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "Router Name";

                // Records 66 or 56 but returns the stored name either way, so the result may be
                // null or empty. IsRouterNameAvailable lets the view decide whether to show it.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.RouterName))
                    CommonUtils.ReportingAgent.addTracking(66);
                else
                    CommonUtils.ReportingAgent.addTracking(56);

                return CommonUtils.NetworkCheckObj.RouterName;
            }
        }

        /// <summary>
        /// Uses the same emptiness test as RouterName but records nothing, so reading it does not
        /// add to the counts.
        /// </summary>
        public Boolean IsRouterNameAvailable
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return true;

                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.RouterName))
                    return false;

                return true;
            }
        }

        public Boolean IsRouterSupportURLAvailable
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return true;

                // Records 67 or 57 on every read. ContactRouterCompany starts this same URL, so
                // false here means that command has nothing to open.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.RouterSupportURL))
                {
                    CommonUtils.ReportingAgent.addTracking(67);
                    return false;
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(57);
                    return true;
                }
            }
        }

        public String SSID
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "SSID";

                // Availability is judged from the signal strength, not from the SSID itself. With
                // a zero strength the unavailable text is shown even when an SSID is stored.
                if (CommonUtils.NetworkCheckObj.SignalStrength == 0)
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");

                return CommonUtils.NetworkCheckObj.RouterSSID;
            }
        }

        public String Gateway
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "255.255.255.255";

                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.GatewayIPAddress) || (CommonUtils.NetworkCheckObj.GatewayIPAddress == "0.0.0.0"))
                {
                    CommonUtils.ReportingAgent.addTracking(64);
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(54);
                    return CommonUtils.NetworkCheckObj.GatewayIPAddress;
                }

            }
        }

        public String Security
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "Security";

                if (CommonUtils.NetworkCheckObj.SignalStrength == 0)
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");

                return CommonUtils.NetworkCheckObj.Security;
            }
        }

        public String RouterMac
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "00:00:00:00:00:00";

                // Returns the unavailable text without recording any code.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.RouterMacAddress))
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");

                return CommonUtils.NetworkCheckObj.RouterMacAddress;
            }
        }

        public String InternetIP
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "255.255.255.255";

                // An empty WAN address records 65 and a present one records 55.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.WanIP))
                {
                    CommonUtils.ReportingAgent.addTracking(65);
                    return Translations.Instance.GetTranslationFromKey("NC_Information_Unavailable");
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(55);
                    return CommonUtils.NetworkCheckObj.WanIP;
                }

            }
        }

        public String ISPName
        {
            get
            {
                if (CommonUtils.NetworkCheckObj == null)
                    return "ISPName";

                // An empty ISP gives an empty string rather than the unavailable text. ShowISP
                // relies on this to collapse the row.
                if (String.IsNullOrEmpty(CommonUtils.NetworkCheckObj.ISP))
                {
                    CommonUtils.ReportingAgent.addTracking(68);
                    return "";
                }
                else
                {
                    CommonUtils.ReportingAgent.addTracking(58);
                    return CommonUtils.NetworkCheckObj.ISP;
                }

            }
        }

        public Visibility ShowISP
        {
            get
            {
                // Reads ISPName, so evaluating this records code 58 or 68 once more on each
                // refresh.
                return !string.IsNullOrEmpty(ISPName) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keyed collection of URLs offered for testing. The key and the value are the same string,
        /// and addToURLs checks the key to avoid duplicates.
        /// </summary>
        private ObservableCollectionKeys<String> _TestUrls = new ObservableCollectionKeys<string>();
        public ObservableCollectionKeys<String> TestUrls
        {
            get { return _TestUrls; }
            set
            {
                _TestUrls = value;
                OnPropertyChanged("TestUrls");
            }
        }

        /// <summary>
        /// Starts true. TestURL sets it false for the length of a test and back to true on both its
        /// normal and exception paths.
        /// </summary>
        private bool _IsURLTestReady = true;
        public bool IsURLTestReady
        {
            get { return _IsURLTestReady; }
            set
            {
                _IsURLTestReady = value;
                OnPropertyChanged("IsURLTestReady");
            }
        }

        /// <summary>
        /// With a diagnostic object, the link shows only if its help file exists. The path is
        /// HelpPath joined directly to the file name with no separator added, so HelpPath must end
        /// with one. Without an object the link is shown. File.Exists runs on every read.
        /// </summary>
        public Visibility ShowConnectToNetwork
        {
            get
            {
                if (CommonUtils.NetworkCheckObj != null)
                {
                    if (File.Exists(CommonUtils.HelpPath + connectToNwFile))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }

        }
        public Visibility ShowManageWireless
        {
            get
            {
                if (CommonUtils.NetworkCheckObj != null)
                {
                    if (File.Exists(CommonUtils.HelpPath + manageWirelessFile))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }

        }
        /// <summary>
        /// Unlike the other links, this one depends on the gateway address rather than a help file,
        /// matching the test in Gateway.
        /// </summary>
        public Visibility ShowConfigureRouter
        {
            get
            {
                if (CommonUtils.NetworkCheckObj != null)
                {
                    if (!string.IsNullOrEmpty(CommonUtils.NetworkCheckObj.GatewayIPAddress) && (CommonUtils.NetworkCheckObj.GatewayIPAddress != "0.0.0.0"))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }

        }
        public Visibility ShowResetRouterModem
        {
            get
            {
                if (CommonUtils.NetworkCheckObj != null)
                {
                    if (File.Exists(CommonUtils.HelpPath + resetRouterModemFile))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }

        }
        public Visibility ShowContactISP
        {
            get
            {
                if (CommonUtils.NetworkCheckObj != null)
                {
                    if (File.Exists(CommonUtils.HelpPath + contactISPFile))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }
        }


        /// <summary>
        /// Chosen once per instance from the running OS version. Major version 10 gives
        /// Cnct2nw_win10.html, a version string starting with 6.2 gives Cnct2nw_win8.html, and
        /// anything else, such as 6.1, gives Cnct2nw.html. The Show getters and the help launches
        /// use the same names, so they agree.
        /// </summary>
        string connectToNwFile = "Cnct2nw" + ((Environment.OSVersion.Version.Major == 10) ? "_win10" : (Environment.OSVersion.Version.ToString().StartsWith("6.2")) ? "_win8" : "") + ".html";
        /// <summary>
        /// Only major version 10 has its own file; every other version uses mngwcn.html.
        /// </summary>
        string manageWirelessFile = (Environment.OSVersion.Version.Major == 10) ? "mngwcn_win10.html" : "mngwcn.html";
        string resetRouterModemFile = "pwrcycleMdm.html";
        string contactISPFile = "contactISP.html";

        /// <summary>
        /// Field initializers run before this body, so the help file names are set before any
        /// command can fire.
        /// </summary>
        public NetworkStatusVM()
		{
            connnectToNetworkCommand = new RelayCommand(ConnnectToNetwork);
            adapterSettingsCommand = new RelayCommand(AdapterSettings);

            manageWirelessCommand = new RelayCommand(ManageWireless);
            changeFirewallCommand = new RelayCommand(ChangeFirewall);

            windowsWNSCCommand = new RelayCommand(WindowsWNSC);
            configureRouterCommand = new RelayCommand(ConfigureRouter);

            resetRouterModemCommand = new RelayCommand(ResetRouterModem);
            contactRouterCompanyCommand = new RelayCommand(ContactRouterCompany);

            testURLCommand = new RelayCommand(TestURL);
            contactISPCommand = new RelayCommand(ContactISP);

            // Seeds the list with one entry and selects it, so SelectedTestURL is not null when
            // the first test runs.
            TestUrls.Add("www.hp.com", "www.hp.com");
            SelectedTestURL = "www.hp.com";
        }

        public void ConnnectToNetwork(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("connnectToNetwork clicked", DebugLog.IndentType.None);

            CommonUtils.LaunchHelpTopic(connectToNwFile);
        }

        public void AdapterSettings(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("AdapterSettings clicked", DebugLog.IndentType.None);
            CommonUtils.ReportingAgent.addTracking(16);
            try
            {
                // Opens the network connections control panel applet. A launch failure is caught
                // and ignored, so the user sees nothing.
                Process.Start("ncpa.cpl");
            }
            catch (Exception)
            {

            }
        }

        public void ManageWireless(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("manageWireless clicked", DebugLog.IndentType.None);

            CommonUtils.LaunchHelpTopic(manageWirelessFile);
        }

        public void ChangeFirewall(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Firewall settings clicked", DebugLog.IndentType.None);

            CommonUtils.ReportingAgent.addTracking(17);
            try
            {
                // Opens the shell folder named by this CLSID through explorer with shell execute.
                // Any failure is ignored without logging.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "shell:::{4026492F-2F69-46B8-B9BF-5654FC07E423}",
                    WindowStyle = ProcessWindowStyle.Normal,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {

            }
        }

        public void WindowsWNSC(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("NetworkAndSharingCenter clicked", DebugLog.IndentType.None);

            CommonUtils.ReportingAgent.addTracking(18);
            try
            {
                // Uses the same launch pattern as ChangeFirewall with a different shell folder,
                // but logs a failure when debug logging is on.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "shell:::{8E908FC9-BECC-40f6-915B-F4CA0E70D03D}",
                    WindowStyle = ProcessWindowStyle.Normal,
                    UseShellExecute = true
                });
            }
            catch (Exception ex1)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("WindowsWNSC:: error: " + ex1.Message, DebugLog.IndentType.None);
            }
        }

        public void ConfigureRouter(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ConfigureRouter clicked", DebugLog.IndentType.None);

            CommonUtils.ReportingAgent.addTracking(11);
            try
            {
                // Opens the gateway address as an http page. If the diagnostic object is null, the
                // resulting exception reaches the catch and is only logged.
                Process.Start("http://" + CommonUtils.NetworkCheckObj.GatewayIPAddress);
            }
            catch (Exception ex1)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ConfigureRouter: " + ex1.Message, DebugLog.IndentType.None);
            }
        }

        public void ResetRouterModem(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ResetModem clicked", DebugLog.IndentType.None);


            CommonUtils.LaunchHelpTopic(resetRouterModemFile);
        }
        
        public void ContactRouterCompany(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ContactRouterCompany clicked", DebugLog.IndentType.None);

            CommonUtils.ReportingAgent.addTracking(19);
            try
            {
                // Starts the router support URL directly, and any exception is ignored.
                // IsRouterSupportURLAvailable tells the view whether there is a URL to start.
                Process.Start(CommonUtils.NetworkCheckObj.RouterSupportURL);
            }
            catch (Exception)
            { }
        }

        private String _SelectedTestURL;
        /// <summary>
        /// Bound to the URL the view selects. TestURL reads it for the test itself, for the result
        /// text and for addToURLs.
        /// </summary>
        public String SelectedTestURL
        {
            get { return _SelectedTestURL; }
            set
            {
                _SelectedTestURL = value;
                OnPropertyChanged("SelectedTestURL");
            }
        }

        String _URLTestResult;
        public String URLTestResult
        {
            get { return _URLTestResult; }
            set
            {
                _URLTestResult = value;
                OnPropertyChanged("URLTestResult");
            }
        }

        /// <summary>
        /// Runs the test synchronously on the calling thread. The handler returns only after
        /// NetworkCheckObj.TestUrl finishes and the message box is closed.
        /// </summary>
        public void TestURL(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("TestURL clicked", DebugLog.IndentType.None);

            try
            {
                CommonUtils.ReportingAgent.addTracking(12);
                // Cleared before the test and set again after the message box closes, so controls
                // bound to it can block a second test meanwhile.
                IsURLTestReady = false;
                // Information is the default icon; only the failure and invalid-URL statuses
                // switch it to Error.
                MessageBoxImage messageImage = MessageBoxImage.Information;
                switch (CommonUtils.NetworkCheckObj.TestUrl(SelectedTestURL))
                {
                    case NetworkDiag.testUrlStatus.Failure:
                        messageImage = MessageBoxImage.Error;
                        URLTestResult = SelectedTestURL + ": " + Translations.Instance.GetTranslationFromKey("NC_Information_testURL_fail");
                        break;
                    case NetworkDiag.testUrlStatus.InvalidURL:
                        messageImage = MessageBoxImage.Error;
                        URLTestResult = SelectedTestURL + ": " + Translations.Instance.GetTranslationFromKey("NC_Information_testURL_invalid");
                        break;
                    case NetworkDiag.testUrlStatus.Success:
                        URLTestResult = SelectedTestURL + ": " + Translations.Instance.GetTranslationFromKey("NC_Information_testURL_pass");
                        // Only passing URLs are added. addToURLs skips one already present, so
                        // testing the seeded URL again keeps a single entry.
                        addToURLs(SelectedTestURL);
                        break;
                }

                MessageBox.Show(URLTestResult, Translations.Instance.GetTranslationFromKey("NC_AppTitle"), MessageBoxButton.OK, messageImage);
                
                IsURLTestReady = true;
            }
            catch (Exception ex1)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("TestURL:: error: " + ex1.Message, DebugLog.IndentType.None);
                // Restores the flag on this path as well, so a thrown test does not leave the URL
                // test disabled.
                IsURLTestReady = true;
            }
        }

        private void addToURLs(String url)
        {
            // The key lookup keeps the list free of duplicate entries.
            if (!TestUrls.ContainsKey(url))
                TestUrls.Add(url, url);
            
        }

        public void ContactISP(Object param)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ContactISP clicked", DebugLog.IndentType.None);

            // Opens the same file whose presence ShowContactISP checks; this handler does not
            // check for the file itself.
            CommonUtils.LaunchHelpTopic(contactISPFile);
        }


    }
}
