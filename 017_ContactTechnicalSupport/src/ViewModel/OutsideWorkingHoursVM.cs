/*
 * View model for a screen shown outside support working hours. It reads the hours text once at
 * construction and exposes it with a localized tip and a close-button label; its close command
 * ends the whole application.
 */
using ContactTechnicalSupport.CommonHelp;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine;
using IXVEVO.SupportAssistant.Engine.Contact;
using System.Windows;

namespace ContactTechnicalSupport.ViewModel
{
    public class OutsideWorkingHoursVM : ViewModelBase
    {
        private string _workingHours;
        private RelayCommand _closeCommand;

        public OutsideWorkingHoursVM(MainWindowVM mainWindow)
        {
            // Service info takes priority; the registration's selected time is used only when the
            // main window has none. Because the value is stored once and has no setter, later
            // changes are not reflected.
            _workingHours = (mainWindow.ServiceInfo != null ? mainWindow.ServiceInfo.GetWorkingHours(0) : RegistrationInfo.Instance.OptionSelect.Time);
        }

        public string CloseButtonText
        {
            get
            {
                // The CallMe and CallHP types get the acknowledgment string, and every other type
                // gets the close string.
                if (UIFeature.CTSType == CTSTypes.CallMe || UIFeature.CTSType == CTSTypes.CallHP)
                {
                    return localize.getResourceTranslation("GLB_Acknowledgment");
                }
                return localize.getResourceTranslation("GLB_Close");
            }
        }

        public string WorkingHours
        {
            get
            {
                return _workingHours;
            }
        }

        public string WorkingHoursTip
        {
            get
            {
                // Any {0} placeholder in the title resource is filled with an empty string.
                return string.Format(localize.getResourceTranslation("CON_CallInfo_title"), "");
            }
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                // The command is created on first access and then reused.
                return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnRequestClose()));
            }
        }

        private void OnRequestClose()
        {
            // This shuts down the application, not only this window.
            Application.Current.Shutdown();
        }
    }
}
