/*
 * Chooses how to talk to a printer on a port by probing two discovery paths, then builds the
 * matching device object. GetDeviceType first requests the LEDM discovery tree. A 200 reply means
 * LEDM, or a partial CDM printer when the tree itself lists the CDM services path. Only when the
 * tree request gets a reply other than 200 is the CDM services path probed, and a 200 there means
 * full CDM. GetDevice turns the result into a wrapper, and any failure in either method ends as
 * null or None.
 */
using HPUIODataProvider.CDM;
using HPUIODataProvider.LEDM;
using HPUIODataProvider.UIOResources.UnifiedIODotNET;
using System;

namespace HPUIODataProvider
{
    /// <summary>
    /// A factory pattern to get hp device or partial hp device
    /// </summary>
    public class HPDeviceFactory
    {
        /// <summary>
        /// To returns device type of printer
        /// </summary>
        public enum DeviceType
        {
            /// <summary>
            /// To return the device type as LEDM
            /// </summary>
            LEDM,
            /// <summary>
            /// To return device type as CDM
            /// </summary>
            CDM,
            /// <summary>
            /// To return device type as PartialCDM
            /// </summary>
            PartialCDM,
            /// <summary>
            /// To return device type as None
            /// </summary>
            None
        }

        /// <summary>
        /// To return hp device of LEDM, CDM or PartialCDM type
        /// </summary>
        /// <param name="port">printer port</param>
        /// <returns>
        /// returns null if no device exist on the port</returns>
        public static IHPDevice GetDevice(string port)
        {
            // Exceptions from probing or from the device constructors are swallowed, so a caller
            // sees them only as a null result.
            try
            {
                switch (GetDeviceType(port))
                {
                    case DeviceType.LEDM:
                        return new HPDevices(new HPLedmDevice(port));
                    case DeviceType.CDM:
                        return new HPDevices(new HPCDMDevice(port));
                    case DeviceType.PartialCDM:
                        // The LEDM device is the primary source, and the CDM device is the
                        // fallback for the members the partial type overrides.
                        return new HPPartialCDMDevice(new HPLedmDevice(port), new HPCDMDevice(port));
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                // Exception has been deliberately handled. 
                // To get device type for the given port.
            }

            return null;
        }

        /// <summary>
        /// To return discovery tree uri
        /// </summary>
        public const string DISCOVERY_TREE = "/DevMgmt/DiscoveryTree.xml";

        /// <summary>
        /// To return Web Service Discovery uri
        /// </summary>
        public const string SERVICES_DISCOVERY = "/cdm/servicesDiscovery";

        /// <summary>
        /// To returns device type
        /// </summary>
        /// <remarks>
        /// The printer type is determined by verify discovery tree xml or web service discovery response.
        /// </remarks>
        /// <param name="port">printer port</param>
        private static DeviceType GetDeviceType(string port)
        {
            var uIORequest = new UIORequestHelper(port);
            var uIOResponse = new UIOResponse();
            int responseCode;
            try
            {
                var content = uIORequest.Get(DISCOVERY_TREE, out responseCode, out uIOResponse);
                // A missing address or no HTTP response means nothing answered at all, so the CDM
                // path is not tried.
                if (uIOResponse.Status == UIOResponse.ResponseStatus.UNABLE_TO_CREATE_ADDRESS || uIOResponse.Status == UIOResponse.ResponseStatus.HTTP_RESPONSE_NULL)
                    return DeviceType.None;

                if (200 == responseCode)
                {
                    // Example: a 200 tree whose body contains "/cdm/servicesDiscovery" yields
                    // PartialCDM, and any other 200 body yields LEDM.
                    return content.Contains(SERVICES_DISCOVERY) ? DeviceType.PartialCDM : DeviceType.LEDM;
                }

                // Reached for replies such as 404; the body is ignored and only the status code
                // decides.
                uIORequest.Get(SERVICES_DISCOVERY, out responseCode, out uIOResponse);

                if (200 == responseCode)
                {
                    return DeviceType.CDM;
                }
            }
            catch (Exception)
            {
                // Exception has been deliberately handled. 
                // To get device type for the given port or for a given uri
            }

            return DeviceType.None;
        }
    }   
}
