/*
 * Exposes the system high-contrast setting as a bindable property. It relays SystemParameters'
 * static change event as its own PropertyChanged for that one property only.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
namespace BRALABEX.Utils.Themes
{
    public class UserPrefParameters : INotifyPropertyChanged
    {
        public static readonly UserPrefParameters Instance = new UserPrefParameters();
        public bool HighContrast => SystemParameters.HighContrast;
        public UserPrefParameters()
        {
            // Subscribes to a static event and never unsubscribes, so each instance stays alive as
            // long as the process.
            SystemParameters.StaticPropertyChanged += SystemParametersOnStaticPropertyChanged;
        }
        private void SystemParametersOnStaticPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Ignores every other system parameter, so PropertyChanged fires only for
            // HighContrast.
            if (args.PropertyName == nameof(SystemParameters.HighContrast))
                OnPropertyChanged(args.PropertyName);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
