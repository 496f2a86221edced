using System.Configuration;
using IXVEVO.Talsatro.TransferInterface;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using System.IO;

namespace IXVEVO.ActiveHealth.Commons.Properties
{
    /// <summary>
    /// Transfer Interface related configuration to be used throughout the Cloud
    /// This class is basically a wrap around configuration files that will be used to configure all 
    /// the Cloud instances.
    /// </summary>
    public class BaseCloudProperties : ITransferInterfaceProperties, ICpsProperties
    {
        /// <summary>
        /// CPS Application Name
        /// </summary>
        public string CpsApplicationName { get { return ActiveHealthConstants.CpsApplicationName; } }

        /// <summary>
        /// CPS Application Version
        /// </summary>
        public string CpsApplicationVersion { get { return ActiveHealthConstants.CpsApplicationVersion; } }

        /// <summary>
        /// Gets the cps base folder.
        /// </summary>
        public string CpsBaseFolder { get { return Path.Combine(ActiveHealthConstants.CommonDataFolderPath, "CPS Configuration Files"); } }

        /// <summary>
        /// Transfer client base folder
        /// </summary>
        public string CloudClientBaseFolder { get { return Path.Combine(ActiveHealthConstants.CommonDataFolderPath, "Transfer Interface"); } }

        /// <summary>
        /// Use only cached CPS configuration when updates are off, or when they are on but
        /// transmission is off (through either ini).
        /// </summary>
        public bool CpsForceCached
        {
            get
            {
                if (!BaseActiveHealthProperties.CpsUpdateEnabled)
                {
                    return true;
                }
                else
                {
                    return !BaseActiveHealthProperties.TransmissionEnabled;
                }
            }
        }

        /// <summary>
        /// The ITG environment is chosen exactly when the agent runs in test mode.
        /// </summary>
        public bool CpsItgEnvironment
        {
            get
            {
                return BaseActiveHealthProperties.TestMode;
            }
        }
    }
}
