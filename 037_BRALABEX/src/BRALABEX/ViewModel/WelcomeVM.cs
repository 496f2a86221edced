/*
 * View model for a welcome overlay with a "do not show" checkbox. IsHideWelcome reads and writes a
 * string value named welcome under the current user's SOFTWARE\<vendor>\HPSF\TalriDex registry
 * key, with the vendor folder taken from CommonUtils.GetHPPath. SaveCommand hides the overlay, may
 * write that registry value, then after a fixed delay restores the main window through
 * CommonUtils.MainVMInstance, which must already be set by then.
 */
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using RalraVex.ViewModels;
using BRALABEX.Utils;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using static IXVEVO.SSF.Common.DebugLog;

namespace BRALABEX.ViewModel
{
    public class WelcomeVM : ViewModelBase
    {
        #region Local variables

        private bool _chkIsDoNotShowMessageSelected;

        #endregion Local variables

        #region Constructor

        public WelcomeVM()
        {
            SaveCommand = new RelayCommand(HandleSave);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Command property tied to SaveButton
        /// </summary>
        ICommand m_SaveCommand;

        /// <summary>
        /// Command property tied to SaveButton
        /// </summary>
        public ICommand SaveCommand
        {
            get { return m_SaveCommand; }
            set { m_SaveCommand = value; }
        }

        public bool IsHideWelcome
        {
            get
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + CommonUtils.GetHPPath() + @"\HPSF\TalriDex\", false);
                // With no key, as on a first run, the welcome counts as not hidden.
                if (key == null) return false;
                using (key)
                {
                    // A missing value defaults to the text True, so the result is false; the
                    // stored text is negated, e.g. "False" gives true.
                    return !Convert.ToBoolean(key.GetValue("welcome", "True"));
                }
            }
            set
            {
                try
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + CommonUtils.GetHPPath() + @"\HPSF\TalriDex\", true);
                    if (key == null)
                    {
                        // The key is created when absent so the write below has a target; any
                        // registry failure is only logged.
                        key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + CommonUtils.GetHPPath() + @"\HPSF\TalriDex\");
                    }
                    using (key)
                    {
                        if (!value) key.SetValue("welcome", "False");
                        else key.SetValue("welcome", "True");
                    }
                }
                catch (Exception ex)
                {
                    if (IsDebug) LogDebugMessage("exception in WelcomeVM IsHideWelcome property: " + Environment.NewLine + ex.ToString(), IndentType.None);
                }
            }
        }

        public bool ChkIsDoNotShowMessageSelected
        {
            get
            {
                return _chkIsDoNotShowMessageSelected;
            }
            set
            {
                // Setting the same value again raises no PropertyChanged.
                if (_chkIsDoNotShowMessageSelected == value) return;
                _chkIsDoNotShowMessageSelected = value;
                OnPropertyChanged("ChkIsDoNotShowMessageSelected");
            }
        }

        #endregion Properties

        #region Methods

        private void HandleSave(object sender)
        {
            try
            {
                Navigator.SetOverlayVisibility(false);
                                         
                if(ChkIsDoNotShowMessageSelected)
                {
                    // This writes the text False to the welcome value.
                    IsHideWelcome = false;
                }

                // Runs on the thread pool and is not awaited, so HandleSave returns at once; after
                // 6000 ms the main grid is made fully opaque and the load control collapsed.
                // Exceptions inside the task are not caught by the catch below.
                Task welcomeTask = Task.Run(async () =>
                {
                    await Task.Delay(6000);
                    CommonUtils.MainVMInstance.MainGridControlOpacity = 1d;
                    CommonUtils.MainVMInstance.LoadControlVisibility = System.Windows.Visibility.Collapsed;
                });
            }
            catch (Exception ex)
            {
                if (IsDebug) LogDebugMessage("exception in WelcomeVM HandleSave(): " + Environment.NewLine + ex.ToString(), IndentType.None);
            }
        }

        #endregion Methods
    }
}
