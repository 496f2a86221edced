using BRALABEX.Model;
using BRALABEX.Utils;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using RalraVex.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BRALABEX.ViewModel
{
    /// <summary>
    /// The main window's model: the tune-up steps that the user ticks (the optional ones, search
    /// indexing and storage sense, also when the command line's OptionalTasks names them), run one
    /// after another on one progress bar, each with its share of it.
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        private int _progressBarValue;
        private double _mainGridControlOpacity = 1d;
        private Visibility _loadControlVisibility = Visibility.Collapsed;
        private string _resultText = string.Empty;
        private object _overlayContent;

        public MainWindowVM()
        {
            CommonUtils.MainVMInstance = this;
            string optionalTasks = CommandLineParser.OptionalTasks ?? string.Empty;
            DisableSearchIndexing = optionalTasks.Contains("searchindexing");
            EnableStorageSense = optionalTasks.Contains("storagesense");
            RunCommand = new RelayCommand(async sender => await RunTasks());
            var welcome = new WelcomeVM();
            if (!welcome.IsHideWelcome)
                ShowOverlay(welcome);
        }

        public BRALABEXSettings HCSettings { get; } = new BRALABEXSettings();

        public bool CleanTemporaryFiles { get; set; } = true;
        public bool CheckSystemFiles { get; set; } = true;
        public bool CleanWebBrowsers { get; set; } = true;
        public bool DisableSearchIndexing { get; set; }
        public bool EnableStorageSense { get; set; }

        public ICommand RunCommand { get; }

        public int ProgressBarValue
        {
            get { return _progressBarValue; }
            set { _progressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
        }

        public double MainGridControlOpacity
        {
            get { return _mainGridControlOpacity; }
            set { _mainGridControlOpacity = value; OnPropertyChanged("MainGridControlOpacity"); }
        }

        public Visibility LoadControlVisibility
        {
            get { return _loadControlVisibility; }
            set { _loadControlVisibility = value; OnPropertyChanged("LoadControlVisibility"); }
        }

        /// <summary>The errors and recommendations of the run, from the XML log.</summary>
        public string ResultText
        {
            get { return _resultText; }
            set { _resultText = value; OnPropertyChanged("ResultText"); }
        }

        /// <summary>The view model that the main window's overlay shows (the welcome, or the question before closing the web browsers).</summary>
        public object OverlayContent
        {
            get { return _overlayContent; }
            set { _overlayContent = value; OnPropertyChanged("OverlayContent"); }
        }

        private void ShowOverlay(object content)
        {
            OverlayContent = content;
            Navigator.SetOverlayVisibility(true);
        }

        /// <summary>Asks whether to close the running web browsers, and waits until the answer hides the overlay.</summary>
        private async Task AskToCloseWebBrowsers()
        {
            if (!WebBrowsers.AnyWebBrowserRunning())
                return;
            ShowOverlay(new WebBrowserValidationPopUpVM { MainWindow = this });
            while (Navigator.Overlay.Visibility == Visibility.Visible)
                await Task.Delay(200);
        }

        /// <summary>Runs the chosen steps, then reads their outcome from the XML log and reports it.</summary>
        public async Task RunTasks()
        {
            var clock = Stopwatch.StartNew();
            CommonUtils.ExecutionStartTime = DateTime.UtcNow.ToString();
            CommonUtils.ExecutionTimes++;
            CommonUtils.ReportingAgent = new DataReporting();
            HPPTUXMLLogging.CreateXMLLog();
            HPPTUXMLEventLogging.CreateXMLLog();
            StateDataHandler sdHandler = StateDataHelper.StateDataHandlerObject;

            var steps = new List<Func<int, Task<int>>>();
            if (CleanTemporaryFiles) steps.Add(share => Task.Run(() => TemporaryFiles.DeleteAll(this, share, sdHandler)));
            if (CheckSystemFiles) steps.Add(share => SystemFileChecker.Start(this, share, sdHandler));
            if (CleanWebBrowsers) steps.Add(async share => { await AskToCloseWebBrowsers(); return await WebBrowsers.ExecuteWebBrowsersCleanUp(this, share, sdHandler); });
            if (DisableSearchIndexing) steps.Add(share => SearchIndexing.Start(this, share, sdHandler));
            if (EnableStorageSense) steps.Add(share => StorageSense.Start(this, share, sdHandler));
            if (steps.Count == 0) return;

            LoadControlVisibility = Visibility.Visible;
            ProgressBarValue = 0;
            foreach (var step in steps)
            {
                await step(100 / steps.Count);
            }
            ProgressBarValue = 100;
            ResultText = HPPTUXMLLogging.ReadXML((int)clock.Elapsed.TotalSeconds, sdHandler);
            HPPTUXMLEventLogging.SendEventLogsFromXML();
            CommonUtils.ReportingAgent.SendReportData(CommonUtils.AppName, HPPTUXMLLogging.ExecutionResult().ToString());
            LoadControlVisibility = Visibility.Collapsed;
        }
    }
}
