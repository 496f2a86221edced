/*
 * Turns a port string into a printer address by trying, in order, a port name, a queue name and an
 * IP address, keeping the first non-null result.
 */
using System;
using HPUIODataProvider.UIOResources.UnifiedIODotNET;

namespace HPUIODataProvider
{
    /// <summary>
    /// To resolve address for the given port
    /// </summary>
    public class UIOAddressResolver
    {
        /// <summary>
        /// To create address for the given port
        /// </summary>
        /// <param name="port">port to resolve address</param>
        /// <returns>resolved address</returns>
        public static Address CreateAddress(string port)
        {
            Address address = null;

            try
            {
                address = Address.CreateAddressFromPortName(port);

                if (address == null)
                    address = Address.CreateAddressFromQueueName(port);

                if (address == null)
                    address = Address.CreateAddressFromIPAddress(port);
            }
            catch (Exception)
            {
                //Ignore the exception here
            }

            // An exception can only occur while the address is still null, so a failure in any
            // step returns null.
            return address;
        }
    }
}
