using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;

namespace JalleTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set from the session-ending event so exit handling can recognize logoff or shutdown.
        /// </summary>
        public bool WindowsEnding;
        public Models.UsageMetrics MetricsObj;
        public Models.ComputerProduct ComputerProductInst;
        public Models.GenericProductBase CurrentProduct;
        public Views.PrinterLowInkMainView PrinterLowInkMainWindow;
        Window CurrentWindow;
        public bool MastiffReady;
        /// <summary>
        /// Static, and recreated on each MainLogic call, so every postpone in a run goes through
        /// the same instance.
        /// </summary>
        static Utils.Tasks printerLowInkTasks;

        /// <summary>
        /// Creates a scheduled task to launch our executable with the /show option so that after
        /// Spark installs we'll display our popup. If the task already exists and has the correct
        /// path/filepath to the executable, don't do anything.
        /// </summary>
        static bool CreateTask2ShowPLIPopup(double delay)
        {
            // Stays false if anything throws, so the caller does not mark the install as done.
            bool retval = false;
            try
            {
                //create a task which will come back in 30 minutes so that we can
                //check to display our UI. If the task already exists and has the same path do not
                //create it again. If it exists but has a different path to the executable
                //delete it and recreate the task path.
                string taskName = Utils.Common.PrinterLowInkTaskName;
                string taskPath = System.Windows.Forms.Application.ExecutablePath;
                string description = Utils.Common.AppProductName + ": Initial task";
                Utils.Tasks taskUtil = new Utils.Tasks();

                // An existing task pointing at this exact executable is left as is. One pointing
                // elsewhere is deleted and recreated, so after an update the task launches the
                // current path.
                if (taskUtil.DoesDORDALIOTaskExist(taskName))
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage(taskName + " exists.");

                    if (taskUtil.ExePath == taskPath)
                    {
                        //task already exists and has the correct path, just return true;
                        return true;
                    }
                    else
                    {
                        //task exists with different path, delete it.
                        taskUtil.DeleteTask(taskName);
                    }
                }//task exists

                //task doesn't exist, create one
                retval = taskUtil.CreateInstantTask(true, taskPath, taskName, description, "/show", delay);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in CreateTask2ShowBingPopup:" + ex.Message);
            }
            return retval;
        }//createTask2ShowBingPopup


        //mainLogic
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Handle Reg keys as soon as the UI app launches
            //If problem with setting get initial values, we should quit the app
            //Without setting the reg key paths the rest the app is useless. Quit early!
            try
            {
                // Without the registry paths nothing else can work, so a false result or an
                // exception ends the app before any other setup.
                if (Utils.Common.SetRegKeyPaths(false) == false)
                {
                    Shutdown();
                    return;
                }
            }//try
            catch
            {
                Shutdown();
                return;
            }

            try
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("============Begin " + System.Windows.Forms.Application.ProductName + " v" + System.Windows.Forms.Application.ProductVersion.ToString() + "============");
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage(Environment.CommandLine);
                }

                // WindowsEnding is set from this event so logoff and shutdown can be told apart at
                // exit.
                Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

                MetricsObj = new Models.UsageMetrics();

                // This comes after MetricsObj is created, so even an early quit has a metrics
                // object for Application_Exit.
                if (PreInstanceCheck())
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Running instance detected, quitting");
                    Shutdown();
                    return;
                }//PreInstanceCheck

                //enable TLS protocols
                try
                {
                    // The flags are OR-ed to allow TLS 1.0, 1.1 and 1.2 together. A platform that
                    // rejects the value keeps its default.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                }
                catch { }

                //Parse command line parameters to see which mode we should run in
                Utils.CommandLineOptions.ParseCommandLine(e.Args);

                //this variable is used to indicate if we should go through
                //the checking process to display the popup (after task scheduler launch us on time)
                //or if we should immediately terminate(DORDALIO package install)
                bool exitOut = false;

                switch (Utils.CommandLineOptions.ExecutionMode)
                {
                    case Utils.CommandLineOptions.ExecutionModeType.InstallActivate:
                        //DORDALIO has finished installing or an update has occurred. create the task which will come back in 30 minutes.
                        //If the task already exists and has the same path do not create it
                        // again. If it exists but has a different path to the executable
                        //delete it and recreate the task path.

                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("install mode - initializing " + Utils.Common.AppProductName);
                        // In install mode the keys are created with SetRegKeyPaths(true) when the
                        // read-only lookup found none.
                        if (Utils.Common.PrinterLowInkRegKey == null)
                        {
                            Utils.Common.SetRegKeyPaths(true);
                        }//if REg is null, create one

                        if (Utils.Common.PrinterLowInkRegKey != null)
                        {
                            //We will need CPU in the following status to decide if the app need to show the notification
                            ComputerProductInst = new Models.ComputerProduct();

                            // IsInstalled is set only when the task exists with this executable's
                            // path or was just created.
                            if (CreateTask2ShowPLIPopup(0.5))
                            { ///task created
                              //install successful
                                Utils.Common.IsInstalled = true;
                            }//task not created
                        }//if reg has the correct paths

                        //go into /clean mode for this occurrence, jump back to Main
                        //Shutdown will be called from Main when the app exits.
                        break;

                    case Utils.CommandLineOptions.ExecutionModeType.OnSchedule:
                        //we've been launched by the task scheduler, proceed with business logic

                        //in case the user deleted the Reg keys after initiallly running UI
                        if (Utils.Common.PrinterLowInkRegKey == null)
                        {
                            //user deleted the reg keys, exit
                            exitOut = true;
                        }
                        else
                        {
                            ComputerProductInst = new Models.ComputerProduct();

                            if (ComputerProductInst == null)
                            {
                                //user deleted the reg keys or program already who ran into problem.
                                //serial number could not be converted to a known product with Bing.
                                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("CurrentProduct is null, serial number could not be converted to a device");
                                exitOut = true;
                            }
                            else
                            {
                                // IsTerminated is set after the user opens the offer URL, so later
                                // scheduled runs stop here.
                                if (Utils.Common.IsTerminated)
                                {
                                    //This product has been terminated. Exit now.
                                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Printer Low Ink has been terminated for current product. Quitting");
                                    exitOut = true;
                                }
                            }

                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exitOut=" + exitOut.ToString());

                            if (exitOut == false)
                            {
                                MainLogic();
                            }//if exitOut==false
                        }//else - reg key is not null
                        break;
                }//switch

                //close the main window if its still open
                if ((PrinterLowInkMainWindow == null) || (PrinterLowInkMainWindow.IsLoaded == false))
                {
                    Shutdown();
                }
            }//try
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in startup : " + ex.Message + "\r\n" + ex.StackTrace);
                // Shutdown is attempted even after a failure, so a scheduled run never lingers.
                try
                {
                    Shutdown();
                }
                catch { }
            }
        }//onStartup

        /// <summary>
        /// Runs the eligibility checks in a fixed order and stops at the first check that sets a
        /// non-zero termination code. When PrinterLowInkSimulation is on, every block runs anyway,
        /// so a later code overwrites an earlier one. Each postponing check moves the scheduled
        /// task by its own interval.
        /// </summary>
        private void MainLogic()
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered mainLogic");

            int terminationCode = 0;
            printerLowInkTasks = new Utils.Tasks();

            try
            {
                //Check if PC opted in the popup flag

                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("check NotifyPopup Opt In");

                    if (Utils.Common.PopupOptedIn == false)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("NotifyPopup value = " + Utils.Common.PopupOptedIn + ", postpone the task and retry 30 days later. ");
                        terminationCode = 8;
                        // 30 * 24 hours equals 720 hours, so the popup is retried in 30 days.
                        printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(30 * 24, 0, 0));
                    }//if reg key NotifyPopup is set to 0
                }//if no termination code has been found yet

                //Check if machine is Subscription Device

                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("check if Device is subscription devices");

                    // A subscription computer ends the run with code 9 and does not postpone the
                    // task.
                    bool isSubStatusDevice = Utils.Common.CheckSubStatus();

                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Device Subscription? " + isSubStatusDevice.ToString());

                    if (isSubStatusDevice)
                    {
                        terminationCode = 9;
                    }
                }//if no termination code has been found yet

                //check if other popups such as DORDALIO or HPWC are up
                //if so postpone and exit
                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("check if DORDALIO is running");

                    // Several processes may use this name, so each one's command line is read
                    // through WMI to find the one that carries the support assistant name.
                    Process[] dordalioProcess = Process.GetProcessesByName("WWAHost");
                    for (int i = 0; i < dordalioProcess.Length; ++i)
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + dordalioProcess[i].Id))
                        {
                            using (ManagementObjectCollection results = searcher.Get())
                            {
                                // A query by a single ProcessId yields at most one row. It yields
                                // none if the process exited in between.
                                var item = results.Cast<ManagementBaseObject>().SingleOrDefault();
                                if (item != null)
                                {
                                    if (item["CommandLine"].ToString().IndexOf("HPSupportAssistant", StringComparison.OrdinalIgnoreCase) > -1)
                                    {
                                        //dordalio is running
                                        terminationCode = 3;
                                        // This only leaves the for loop. The other-popup check
                                        // below is skipped because the code is now 3.
                                        break;
                                    }
                                }
                            }
                        }
                    }//for

                    //check if hpwc or bing are running
                    if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("check if HPWC or Bing are running");
                        int hpwcProcess = Process.GetProcessesByName("SydaRo").Length;
                        int bingProcess = Process.GetProcessesByName("BingPopup").Length;
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("hpwcProcess: " + hpwcProcess + " // bingProcess: " + bingProcess);
                        if (hpwcProcess > 0 || bingProcess > 0)
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Another Popup is running!! Postpone!!");
                            terminationCode = 3;
                        }
                    }//if no termination code has been found yet

                    // Both the assistant check and the other-popup check share code 3 and a 1-hour
                    // retry.
                    if (terminationCode == 3)
                    {
                        printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(1, 0, 0));
                    }//if postponeCode=3
                }//if no termination code has been found yet

                //don't perform checks and proceed to show popup if device full-screen mode is active
                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    //check for full screen mode, no games allowed
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("check if User in Full Screen Mode");

                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Full Screen Flag: " + Utils.FullScreenMode.CheckFullScreen());
                    if (Utils.FullScreenMode.CheckFullScreen())
                    {
                        terminationCode = 4;
                        // A full-screen application pushes the retry 30 minutes out.
                        printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(0, 30, 0));
                    }
                }//if no termination code has been found yet

                //only show popup in supported countries
                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Check User Country Code");

                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("User Country Code: " + Models.SystemInfo.CountryCode);
                    if (!IsValidCountryForOffers(Models.SystemInfo.CountryCode))
                    {
                        // An unsupported country records code 6 without postponing, so the task
                        // keeps its current schedule.
                        terminationCode = 6;
                    }
                }//if no termination code has been found yet

                //if here then no termination code has been found yet
                //Check Ink Levels
                if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                {
                    bool subStatusFlag = false;
                    bool ofeferFlag = false;
                    bool lowInkFlag = false;
                    //Check HP Printer Low Ink criteria for ComputerProduct and first-level PeripheralProducts(attached printers)
                    foreach (Models.GenericProductBase printer1 in ComputerProductInst.AttachedProducts)
                    {
                        bool printerSubFlag = false;
                        bool printerOfferFlag = false;
                        bool printerLowInkFlag = false;

                        // CurrentProduct keeps the last printer examined, which is what
                        // UpdateMainWindow, LaunchPrivacy and PostMetrics later read.
                        CurrentProduct = printer1;
                        try
                        {
                            //check if Machine is a subscription device
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Check Subscription Device");

                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Subscription Status: " + CurrentProduct.SubscriptionStatus);
                            // printerSubFlag means eligible, so it is true when the printer is not
                            // a subscription device.
                            if (!CurrentProduct.SubscriptionStatus)
                            {
                                printerSubFlag = true;
                            }

                            //Check PL Code
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Check ProductLine Code");

                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("ProductLine Code: " + CurrentProduct.ProductLineCode);
                            if (IsValidProductLineForOffers(CurrentProduct.ProductLineCode))
                            {
                                printerOfferFlag = true;
                            }

                            //Check IISubscribed
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Check MASL Flag");

                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("MASL Flag: " + CurrentProduct.IISubscriebed.ToString());
                            // The offer needs both a listed product line code and IISubscriebed
                            // false. This line runs after the product line check so it can only
                            // clear the flag, never set it.
                            printerOfferFlag = !CurrentProduct.IISubscriebed && printerOfferFlag;


                            //Check Low Ink
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Check Low Ink");

                            // A null list leaves printerLowInkFlag false, so that printer cannot
                            // pass.
                            List<Models.Cartridge> inkLevelList = CurrentProduct.InkLevels;
                            if (!(inkLevelList == null))
                            {
                                foreach (var inkLevel in inkLevelList)
                                {
                                    // A cartridge counts as low when its status contains "low" in
                                    // any letter case. One low cartridge is enough for the
                                    // printer.
                                    if (inkLevel.S.ToLower().Contains("low"))
                                    {
                                        printerLowInkFlag = true;
                                    }
                                }
                            }
                            else
                            {
                                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Not able to get Cartridge info, list null!!!");
                            }

                        }//try
                        catch (Exception e)
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in Printer Eligibility for  " + CurrentProduct.SerialNumber + " : " + e.Message);
                        }


                        // Each flag is OR-ed across all printers. So the summary below reports a
                        // category as failed only if no printer passed it, even when no single
                        // printer passed all three.
                        subStatusFlag |= printerSubFlag;
                        ofeferFlag |= printerOfferFlag;
                        lowInkFlag |= printerLowInkFlag;

                        // All three conditions must hold on the same printer. Passing them spread
                        // across different printers never reaches the popup.
                        if (printerSubFlag && printerOfferFlag && printerLowInkFlag)
                        {
                            //target is met for this laptop or attached printer -- we are good to proceed to cloud check
                            if (Models.LocalConstants.PrinterLowInkSimulation)
                            {
                                //change to laptop info
                                CurrentProduct = ComputerProductInst;
                            }

                            if (terminationCode == 0 || Models.LocalConstants.PrinterLowInkSimulation)
                            {
                                if (Utils.ConnectivityCheck.isInternetConnected(Utils.Common.PrinterLowInkRegKey))
                                {
                                    //Update text contents and images etc. on the UI main window to reflect the current eligible computer/printer

                                    if (UpdateMainWindow() == true)
                                    {
                                        // This blocks the startup thread until the window reports
                                        // WebBrowserCompleted. DoEvents pumps messages every 100
                                        // ms so the browser content can finish loading.
                                        while (PrinterLowInkMainWindow.WebBrowserCompleted == false)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            System.Windows.Forms.Application.DoEvents();
                                        }

                                        // If MastiffReady is false, the loop moves on to the next
                                        // printer. UpdateMainWindow returns true only when it
                                        // first creates the window, so later printers log "Not
                                        // able to show Popup" instead of showing.
                                        if (MastiffReady == true)
                                        {
                                            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Show Popup");

                                            PrinterLowInkMainWindow.Show();
                                            // After the popup is shown, the next run is pushed out
                                            // 90 days and no further printers are checked.
                                            printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(90, 0, 0, 0));
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Not able to show Popup! Move to next available product to check");
                                    }
                                }
                                else
                                {
                                    //internet cannot be connected, postpone and check later.
                                    printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(1, 0, 0));
                                    // With no connection the task is retried in 1 hour. The loop
                                    // stops, so other printers are not tried on this run.
                                    break;
                                }
                            }

                        }//if firstline target met

                    }//foreach (GenericProductBase currentProduct0 in AttachedProducts)

                    //We will terminate this time if condition not met for UI.
                    if (!subStatusFlag)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Printer is Subscription Device");
                        terminationCode = 9;
                    }
                    else if (!ofeferFlag)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Printer targeting not satisfied");
                        terminationCode = 5;
                        printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(90, 0, 0, 0));
                    }
                    else if (!lowInkFlag)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Low ink criteria not satisfied");
                        terminationCode = 7;
                        printerLowInkTasks.PostponeTask(Utils.Common.PrinterLowInkTaskName, new TimeSpan(90, 0, 0, 0));
                    }
                }
                TerminateReminder(terminationCode);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in main loop: " + ex.Message + (ex.StackTrace));
            }
        }

        /// <summary>
        /// Converts the code into stored text. Nothing is stored when the registry key is missing,
        /// which leaves PostMetrics reading the earlier TerminationCode.
        /// </summary>
        private void TerminateReminder(int terminationCode)
        {
            string terminationReason = string.Empty;

            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered TerminateReminder: terminationCode: " + terminationCode, IXVEVO.SSF.Common.DebugLog.IndentType.Indent);

            if (Utils.Common.PrinterLowInkRegKey != null)
            {
                // Code 0, meaning the popup was shown or nothing failed, falls into "Unknown"
                // here.
                switch (terminationCode)
                {
                    case 1: terminationReason = "Generic error (uncaught exception at high level)"; break;
                    case 2: terminationReason = "Time out error, Mastiff could not return within given time out. 2xx for further breakdown."; break;
                    case 3: terminationReason = "DORDALIO is currently running, postponed"; break;
                    case 4: terminationReason = "Full screen mode is active, postponed"; break;
                    case 5: terminationReason = "Printer targeting not satisfied"; break;
                    case 6: terminationReason = "Country targeting not satisfied"; break;
                    case 7: terminationReason = "Low ink criteria not satisfied"; break;
                    case 8: terminationReason = "NotifyPopup is not enabled"; break;
                    case 9: terminationReason = "Device is Subscription devices"; break;
                    default: terminationReason = "Unknown"; break;
                }

                Utils.Common.TerminationCode = terminationCode;
                Utils.Common.TerminationReason = terminationReason;
            }//if PrinterLowInkRegKey !=null

            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting TerminateReminder, TerminationReason: " + terminationReason, IXVEVO.SSF.Common.DebugLog.IndentType.Outdent);
        }//TerminateReminder

        //page privacy redirector
        public void LaunchPrivacy()
        {
            try
            {
                //The Beta redirector
                string sURL = "https://privacy-redirector.example/Common/npcRedirectorPage.asp";
                // PName is sent empty. Country, language and product line values are appended
                // without encoding.
                sURL += "?PNumber=" + EncodeURL(CurrentProduct.ProductNumber) + "&PName=" + "&Country=" + Models.SystemInfo.CountryCode + "&Lang=" + Models.SystemInfo.LanguageCode + "&PL=" + CurrentProduct.ProductLineCode + "&Source=DORDALIO" + "&Context=hpprivacy" + "&SerialNumber=" + EncodeURL(CurrentProduct.SerialNumber);

                Process.Start(sURL);

            }
            catch { }
        }

        private string EncodeURL(string url)
        {
            // Only these six characters are replaced, and "%" itself is left as is. For example,
            // "A B&C" becomes "A%20B%26C". No replacement produces a character that another
            // replacement targets, so the order does not matter.
            url = url.Replace("?", "%3f");
            url = url.Replace("=", "%3d");
            url = url.Replace("&", "%26");
            url = url.Replace("+", "%2b");
            url = url.Replace(" ", "%20");
            url = url.Replace("#", "%23");
            return url;
        }

        //Respond to button clicks from the user, perform business logic
        //Typically will call another method
        public void HandleUserOptions(Utils.UserOptions userChoice)
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("User chose: " + userChoice.ToString());
            System.Windows.Forms.Application.DoEvents();

            //store telemetry
            if (Utils.Common.AppInstance.MetricsObj != null)
            {
                // The tracking id is offset by 30 from the option value; for example, an option
                // value of 2 records 32.
                Utils.Common.AppInstance.MetricsObj.AddTracking(30 + (int)userChoice);
            }

            if (userChoice == Utils.UserOptions.LaunchUrl)
            { //url opened
                // Opening the offer marks the product terminated and stores LastAction = 2 as a
                // DWORD, which ends future scheduled runs at the IsTerminated check.
                Utils.Common.IsTerminated = true;

                if (Utils.Common.PrinterLowInkRegKey != null)
                {
                    Utils.Common.PrinterLowInkRegKey.SetValue("LastAction", 2, RegistryValueKind.DWord);
                }
            }

            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("User choice after click exit button: " + userChoice.ToString());
            // The flag is set before Close so the window's own closing logic can tell a
            // UI-initiated close.
            PrinterLowInkMainWindow.UserClosingFromUI = true;
            PrinterLowInkMainWindow.Close();

            Shutdown();
        }//HandleUserOptions

        //prepare the main UI for the current product
        public bool UpdateMainWindow()
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("*** Start UpdateMainWindow ***");

            bool returnFlag = false;

            try
            {
                //initialize the UI, reset all values to defaults
                if (PrinterLowInkMainWindow == null)
                {
                    PrinterLowInkMainWindow = new Views.PrinterLowInkMainView();

                    // A true result means this call created the window. Later calls still refresh
                    // the content but return false.
                    returnFlag = true; //only if the UI hasn't been initialized will returnflag be set to true
                }//if PrinterLowInkMainWindow==null

                // Localization and properties are reapplied on every call, including when the
                // window already exists.
                CurrentWindow = PrinterLowInkMainWindow;

                //do localization:
                Utils.Localization.LocalizeUI(PrinterLowInkMainWindow);
                Utils.Localization.LocalizeUIElement(PrinterLowInkMainWindow.feedbackPopup);

                PrinterLowInkMainWindow.Topmost = true; //keep on top of other apps
                PrinterLowInkMainWindow.ShowInTaskbar = false;

                //set the product name and offer on the main view(either printer name or laptop name depending on the mode)

                if (CurrentProduct.ProductName.Length > 3)
                {
                    PrinterLowInkMainWindow.txtProductName.Text = CurrentProduct.ProductName;
                    PrinterLowInkMainWindow.txtProductName.ToolTip = CurrentProduct.ProductName;
                }

                // Red marks a low cartridge and green any other status.
                var redColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#d7410b"));
                var greenColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#4D9023"));

                bool showCyanCart = false;
                bool showYellowCart = false;
                bool showMagentaCart = false;
                bool showBlackCart = false;
                bool showPhotoBlackCart = false;
                bool showTriColorCart = false;

                if (!Models.LocalConstants.PrinterLowInkSimulation)
                {
                    //set ink levels on UI
                    foreach (Models.Cartridge aCart in CurrentProduct.InkLevels)
                    {
                        // Cartridge names are matched case-insensitively against c, y, m, k, pk
                        // and cmy. Other names are ignored and their panel stays hidden.
                        switch (aCart.N.ToLower())
                        {
                            case "c":
                                PrinterLowInkMainWindow.cyanBar.Value = Convert.ToDouble(aCart.L);
                                // The level is prepended to the text already in the control. For
                                // example, with "20" and existing text "%", the result is "20%".
                                // Running this twice on the same window would prefix the level
                                // again.
                                PrinterLowInkMainWindow.cyanStatus.Text = (aCart.L) + PrinterLowInkMainWindow.cyanStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.cyanStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.cyanStatus.Foreground = greenColor;
                                }
                                showCyanCart = true;
                                break;
                            case "y":
                                PrinterLowInkMainWindow.yellowBar.Value = Convert.ToDouble(aCart.L);
                                PrinterLowInkMainWindow.yellowStatus.Text = (aCart.L) + PrinterLowInkMainWindow.yellowStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.yellowStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.yellowStatus.Foreground = greenColor;
                                }
                                showYellowCart = true;
                                break;
                            case "m":
                                PrinterLowInkMainWindow.magentaBar.Value = Convert.ToDouble(aCart.L);
                                PrinterLowInkMainWindow.magentaStatus.Text = (aCart.L) + PrinterLowInkMainWindow.magentaStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.magentaStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.magentaStatus.Foreground = greenColor;
                                }
                                showMagentaCart = true;
                                break;
                            case "k":
                                PrinterLowInkMainWindow.blackBar.Value = Convert.ToDouble(aCart.L);
                                PrinterLowInkMainWindow.blackStatus.Text = (aCart.L) + PrinterLowInkMainWindow.blackStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.blackStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.blackStatus.Foreground = greenColor;
                                }
                                showBlackCart = true;
                                break;
                            case "pk":
                                PrinterLowInkMainWindow.photoBlackBar.Value = Convert.ToDouble(aCart.L);
                                PrinterLowInkMainWindow.photoBlackStatus.Text = (aCart.L) + PrinterLowInkMainWindow.photoBlackStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.photoBlackStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.photoBlackStatus.Foreground = greenColor;
                                }
                                showPhotoBlackCart = true;
                                break;
                            case "cmy":
                                PrinterLowInkMainWindow.triColorBar.Value = Convert.ToDouble(aCart.L);
                                PrinterLowInkMainWindow.triColorStatus.Text = (aCart.L) + PrinterLowInkMainWindow.triColorStatus.Text; //display the ink level too

                                if (aCart.S.ToLower().Contains("low"))
                                {
                                    PrinterLowInkMainWindow.triColorStatus.Foreground = redColor;
                                }
                                else
                                {
                                    PrinterLowInkMainWindow.triColorStatus.Foreground = greenColor;
                                }
                                showTriColorCart = true;
                                break;
                            default:
                                break;
                        }
                    }

                }
                else
                {
                    // Simulation uses fixed levels: cyan 20, yellow 20, magenta 100, black 50,
                    // photo black 75 and tri-color 30. Only cyan and tri-color get a status color.
                    PrinterLowInkMainWindow.cyanBar.Value = Convert.ToDouble("20");
                    PrinterLowInkMainWindow.cyanStatus.Text = ("20") + PrinterLowInkMainWindow.cyanStatus.Text;
                    PrinterLowInkMainWindow.cyanStatus.Foreground = redColor; //display the ink level too
                    showCyanCart = true;

                    PrinterLowInkMainWindow.yellowBar.Value = Convert.ToDouble(20);
                    PrinterLowInkMainWindow.yellowStatus.Text = ("20") + PrinterLowInkMainWindow.yellowStatus.Text;
                    showYellowCart = true;

                    PrinterLowInkMainWindow.magentaBar.Value = Convert.ToDouble(100);
                    PrinterLowInkMainWindow.magentaStatus.Text = ("100") + PrinterLowInkMainWindow.magentaStatus.Text;
                    showMagentaCart = true;

                    PrinterLowInkMainWindow.blackBar.Value = Convert.ToDouble(50);
                    PrinterLowInkMainWindow.blackStatus.Text = ("50") + PrinterLowInkMainWindow.blackStatus.Text;
                    showBlackCart = true;

                    PrinterLowInkMainWindow.photoBlackBar.Value = Convert.ToDouble(75);
                    PrinterLowInkMainWindow.photoBlackStatus.Text = ("75") + PrinterLowInkMainWindow.photoBlackStatus.Text;
                    showPhotoBlackCart = true;

                    PrinterLowInkMainWindow.triColorBar.Value = Convert.ToDouble(30);
                    PrinterLowInkMainWindow.triColorStatus.Text = ("30") + PrinterLowInkMainWindow.triColorStatus.Text;
                    PrinterLowInkMainWindow.triColorStatus.Foreground = greenColor;
                    showTriColorCart = true;
                }

                PrinterLowInkMainWindow.spCyanCart.Visibility = showCyanCart ? Visibility.Visible : Visibility.Collapsed;
                PrinterLowInkMainWindow.spYellowCart.Visibility = showYellowCart ? Visibility.Visible : Visibility.Collapsed;
                PrinterLowInkMainWindow.spMagentaCart.Visibility = showMagentaCart ? Visibility.Visible : Visibility.Collapsed;
                PrinterLowInkMainWindow.spBlackCart.Visibility = showBlackCart ? Visibility.Visible : Visibility.Collapsed;
                PrinterLowInkMainWindow.spPhotoBlackCart.Visibility = showPhotoBlackCart ? Visibility.Visible : Visibility.Collapsed;
                PrinterLowInkMainWindow.spTriColorCart.Visibility = showTriColorCart ? Visibility.Visible : Visibility.Collapsed;
                // The ink grid is made visible only when at least one cartridge panel is shown.
                // Otherwise it keeps its earlier visibility.
                if ((showCyanCart || showYellowCart || showMagentaCart || showBlackCart || showPhotoBlackCart || showTriColorCart))
                {
                    PrinterLowInkMainWindow.grdInkLevel.Visibility = Visibility.Visible;
                }

                // The offer is set last, after the product and ink content are in place.
                PrinterLowInkMainWindow.SetProductOffer();
            }//try
            catch (Exception e)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in UpdateMainWindow: " + e.Message);
            }

            return returnFlag;
        }//UpdateMainWindow

        //Launch the offer url for this product/printer
        public void LaunchURL()
        {
            try
            {
                string agentUrl = CTAButton.Instance.OfferURL;
                if (!string.IsNullOrEmpty(agentUrl))
                {
                    if (PrinterLowInkMainWindow != null)
                    {
                        // The popup stops being topmost so the opened browser can come in front of
                        // it.
                        PrinterLowInkMainWindow.Topmost = false;
                        PrinterLowInkMainWindow.ShowInTaskbar = true;
                    }
                    Process.Start(agentUrl);
                }
            }//try 
            catch (Exception e)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Error launching url: " + e.Message);
            }
        }

        //Additional target is required on PL code
        private bool IsValidProductLineForOffers(string pl = "")
        {
            // Matching is exact and case-sensitive. A null or empty code is never eligible.
            if (!string.IsNullOrEmpty(pl))
            {
                //Format doesn't include country code anymore.
                List<string> queryProjectList = new List<string>(new string[] { "2N", "5M", "7T", "DU", "K5", "4H", "GC", "2Q", "IR", "E4", "LG", "N0", "LE", "L9" });

                return queryProjectList.Contains(pl);
            }

            return false;
        }

        //Additional target on Country Code
        private bool IsValidCountryForOffers(string countryCode = "")
        {
            // Matching is exact and case-sensitive on two-letter codes. A null or empty code
            // blocks the offer.
            if (!string.IsNullOrEmpty(countryCode))
            {
                List<string> queryProjectList = new List<string>(new string[] { "US", "AT", "AU", "BE", "CA", "CH", "DE", "ES", "FR", "GB", "IT", "NL", "NZ", "SE" });
                return queryProjectList.Contains(countryCode);
            }

            return false;
        }


        //End: Filter Printers
        private bool PreInstanceCheck()
        {
            try
            {
                // The current process is included in the count, so more than one means another
                // instance exists. Any failure is treated as no other instance.
                if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                {
                    return (true);
                    //running instance detected
                }
                return false;
            }
            catch { return (false); }
        }//PreInstanceCheck

        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            //Handle user logoff or system shutdown
            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("windows logoff/shutdown\r\n");
            WindowsEnding = true;
        }

        public void HandleClose(bool clickExitButton = true)
        {
            try
            {
                // The impression is tracked first, with 61 for the exit button and 57 otherwise.
                // Close and Shutdown run afterwards, before Application_Exit posts metrics.

                //store telemetry
                if (Utils.Common.AppInstance.MetricsObj != null)
                {
                    // Keep exit button impression in website as well
                    if (clickExitButton)
                        Utils.Common.AppInstance.MetricsObj.AddTracking(61); // ExitButtonImpression
                    else
                        Utils.Common.AppInstance.MetricsObj.AddTracking(57); //PopupImpression
                }

                PrinterLowInkMainWindow.Close();
                Shutdown();
                System.Windows.Forms.Application.DoEvents(); //let the app shutdown
            }//try
            catch (Exception e)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in HandleClose: " + e.Message);
            }

        }//HandleClose

        /// <summary>
        /// Cleanup request. As this app is not always running there isn't much to do here that we don't
        /// already do. Just Send metrics if we ever collect them.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //should we send a ping? If user X'ed out, send a ping
            try
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Application_Exit");

                if (!(WindowsEnding))
                {
                    try
                    {
                        var _ = PrinterLowInkMainWindow;
                    }
                    catch { }
                }//don't send ping in windows logoff conditions, NSA will take care of that

                // Metrics are posted on every exit path, including early quits, provided
                // MetricsObj exists.
                PostMetrics();
                Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("============End session============\r\n");
            }
            catch { }
        }//onExit

        private void PostMetrics()
        {
            try
            {
                if (MetricsObj == null)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("PostMetrics: MetricsObj is not initialized, not sending any data");
                }
                else
                {
                    if (ComputerProductInst != null)
                    {
                        // Code 0 is not reported. Other codes go to the diagnostic slot three past
                        // the product's metrics index.
                        if (Utils.Common.TerminationCode != 0)
                        {
                            MetricsObj.AddDiagnosticInfo(ComputerProductInst.ProductBaseMetricsIndex + 3, Utils.Common.TerminationCode);
                        }
                        // Device fields are filled only when the last product examined is a
                        // printer, not the computer.
                        if (CurrentProduct != null && CurrentProduct.IsPCProduct == false)
                        {
                            MetricsObj.DevicePL = CurrentProduct.ProductLineCode;
                            MetricsObj.DevicePn = CurrentProduct.ProductNumber;
                            MetricsObj.DeviceUUID = CurrentProduct.UUID;
                        }
                    }

                    if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Sending metrics");

                    MetricsObj.SendData();
                }//MetricsObj != null
            }
            catch (Exception e)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in postMetrics: " + e.Message);
            }
        }//postMetrics

        private void SessionEndingEventHandler(object sender, SessionEndingEventArgs e)
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug) IXVEVO.SSF.Common.DebugLog.LogDebugMessage("windows logoff/shutdown\r\n");
            WindowsEnding = true;
        }//SessionEnding
    }
}
