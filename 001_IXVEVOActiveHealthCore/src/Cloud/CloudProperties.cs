/*
 * Supplies the settings that the transfer library needs to build Apollo and Amazon storage
 * clients. Several values are read from the CPS configuration on every access, through a new
 * ActiveHealthCpsFile each time, so a config change is picked up without restarting. Endpoint and
 * application name vary with test mode and the INI release mode.
 */
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Core.Objects;
using IXVEVO.Talsatro.TransferInterface;
using IXVEVO.Talsatro.TransferInterface.Amazon;
using IXVEVO.Talsatro.TransferInterface.ApolloDataPlatform;
using IXVEVO.ActiveHealth.Commons.Objects;

namespace IXVEVO.ActiveHealth.Core.Cloud
{
    internal class CloudProperties : BaseCloudProperties, IApolloProperties, IAmazonProperties
    {

        /// <summary>
        /// Always reports APOLLO, even when CloudStorageManager builds an Amazon client from these
        /// same properties.
        /// </summary>
        public ConnectionPolicy ConnectionPolicy
        {
            get { return ConnectionPolicy.APOLLO; }
        }

        #region IApolloProperties

        public string AdpEndpoint
        {
            get
            {
                // An AdpEndpoint property in the config file points the client at another platform.
                string endpoint = new ActiveHealthCpsFile(this).ReadStringProperty("AdpEndpoint");
                if (!string.IsNullOrEmpty(endpoint))
                {
                    return endpoint;
                }
                // With no override, the ITG endpoint is chosen when either test mode is on or the
                // release mode is PRERELEASE. Otherwise the production endpoint is used.
                return BaseActiveHealthProperties.TestMode || ActiveHealthProperties.ReleaseMode == Enums.ReleaseMode.PRERELEASE ? 
                    "http://itg-apollo.example" : "https://apollo.example";
            }
        }

        public string AdpUid
        {
            // The major.minor application version serves as the uid sent to the platform.
            get { return ActiveHealthConstants.ApplicationMajorMinorVersion; }
        }

        public string AdpApplication
        {
            get {
                // Test mode with PRERELEASE gives the "_Test_Prerelease" name, and test mode alone
                // gives "_Test". Outside test mode the plain name is used whatever the release
                // mode. This differs from AdpEndpoint, where PRERELEASE alone selects ITG.
                return BaseActiveHealthProperties.TestMode ? ActiveHealthProperties.ReleaseMode == Enums.ReleaseMode.PRERELEASE ?
                    "HPActiveHealth_Test_Prerelease" : "HPActiveHealth_Test"
                    : "HPActiveHealth";
            }
        }

        public string AdpContent
        {
            get { return "json"; }
        }

        public bool AdpStructured
        {
            get { return true; }
        }

        public string AdpSecretKey
        {
            get { return "<ADP_SECRET_KEY>"; }
        }

        public string AdpValidHashes
        {
            // The accepted hash list comes from the CPS "ApolloHash" property.
            get { return new ActiveHealthCpsFile(this).ReadStringProperty("ApolloHash"); }
        }

        #endregion

        #region IAmazonProperties

        public string AwsRegionEndpoint
        {
            get { return "us-west-2"; }
        }

        public string AwsCognitoIdentityPool
        {
            // The stored CPS value is passed to DecryptWithXor, with the full type name of
            // CryptoUtils as the second argument.
            get { return Commons.Security.CryptoUtils.DecryptWithXor
                    (new ActiveHealthCpsFile(this).ReadStringProperty("CognitoIdentityPool"), typeof(Commons.Security.CryptoUtils).FullName); }
        }

        public string AwsAccessKey
        {
            // Both AWS keys are read as stored from the CPS file, with no transformation.
            get { return new ActiveHealthCpsFile(this).ReadStringProperty("AwsAccessKey"); }
        }

        public string AwsSecretKey
        {
            get { return new ActiveHealthCpsFile(this).ReadStringProperty("AwsSecretKey"); }
        }

        #endregion

    }
}
