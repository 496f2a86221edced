using System;
using System.Configuration;
using System.Windows;

namespace BRALABEX.Utils
{
    /// <summary>
    /// The program's settings (App.config) and its translated texts (the application's string
    /// resources).
    /// </summary>
    public class BRALABEXSettings
    {
        /// <summary>Seconds to wait after each state-data post (setting StateDataPostingInterval, 1 by default).</summary>
        public int StateDataPostingInterval
        {
            get
            {
                int seconds;
                return int.TryParse(ConfigurationManager.AppSettings["StateDataPostingInterval"], out seconds) ? seconds : 1;
            }
        }

        /// <summary>The text of the key, or the key itself where none is defined.</summary>
        public string getResourceTranslation(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
