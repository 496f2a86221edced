using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.API.Configuration
{
    /// <summary>
    /// General settings that a program using the API may read and change; they are kept in the
    /// properties ini.
    /// </summary>
    public static class ActiveHealthGeneralConfiguration
    {
        /// <summary>
        /// Null while the user has not answered.
        /// </summary>
        public static bool? OptIn
        {
            get { return BaseActiveHealthPropertiesIni.OptIn; }
            set { BaseActiveHealthPropertiesIni.OptIn = value; }
        }
    }
}
