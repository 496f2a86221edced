using BRALABEX.Utils;
using BRALABEX.ViewModel;
using System.Globalization;
using System.Windows;

namespace BRALABEX
{
    /// <summary>
    /// Starts from the command line (a CyneVan:// link, /Register, /Unregister or none): registers
    /// or unregisters the protocol when asked, else opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // The manager parses the command line.
            var protocol = new CustomProtocolManager();
            if (protocol.ParsingError || protocol.RegisteringActionRequested() || protocol.UnregisteringActionRequested())
            {
                Shutdown();
                return;
            }
            // The handler posts only when state data is on; the steps call it either way.
            StateDataHelper.StateDataHandlerObject = new StateDataHandler(CommandLineParser.SessionId, CommandLineParser.IsStateDataEnabled, CommandLineParser.IsVerboseMode, CommandLineParser.Source,
                RegionInfo.CurrentRegion.TwoLetterISORegionName, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, CommonUtils.AppVersion, CommandLineParser.Context);
            new View.MainWindow { DataContext = new MainWindowVM() }.Show();
        }
    }
}
