/*
 * Fills in missing identity details of a printer from a product information service reached
 * through the framework's reflection helpers. GetProductImageFileFromPIDS sends the device's
 * product number, looks at the first result only, and copies its product line, large image
 * address, product number and name into fields that are null or empty, leaving fields that are
 * already set unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace ObvoFen.Models
{
    internal static class ProductWebService
    {
        #region public Methods

        /// <summary>
        /// Returns true only when the first result has a non-null ProductNumber; a null device, a
        /// null result array, or any exception returns false.
        /// </summary>
        internal static bool GetProductImageFileFromPIDS(ref PrinterDevice printerDevice)
        {
            var success = false;

            object instance = null;

            try
            {
                if (printerDevice != null)
                {
                    List<string> partNumbers = null;

                    List<string> productNumbers = null;

                    var productNumber = printerDevice.ProductNumber;

                    if (productNumber != null)
                    {
                        // Drops the '#' and everything after it, so "ABC12A#XYZ" becomes "ABC12A";
                        // only the request uses this shortened number, and the device keeps its
                        // own.
                        if (productNumber.Contains('#'))
                        {
                            productNumber = productNumber.Substring(0, productNumber.IndexOf('#'));
                        }
                        productNumbers = new List<string> { productNumber };
                    }

                    // partNumbers is always null here, and productNumbers is null when the device
                    // has no product number, so the service then receives no number to look up.
                    var funcParams = new object[] { "ObvoFen", partNumbers, null, productNumbers };

                    instance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance");

                    var productInfoResult = CommonUtils.InvokeHPFrameworkServiceInterface<object[]>("GetDevicesInfoFromPID", funcParams, instance);

                    if (productInfoResult != null)
                    {
                        // An empty array makes this index throw; the exception is caught and false
                        // is returned.
                        if (productInfoResult[0] != null)
                        {
                            var resultProductNumber = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductNumber", null, productInfoResult[0]);

                            if (resultProductNumber != null)
                            {
                                var resultLgImgUri = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "LgImgUri", null, productInfoResult[0]);

                                var resultProductLineCode = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductLineCode", null, productInfoResult[0]);

                                var resultProductName = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductName", null, productInfoResult[0]);

                                if (string.IsNullOrEmpty(printerDevice.ProductLineCode))
                                {
                                    printerDevice.ProductLineCode = resultProductLineCode?.ToString();
                                }

                                if (string.IsNullOrEmpty(printerDevice.ImageUri))
                                {
                                    printerDevice.ImageUri = resultLgImgUri?.ToString();
                                }

                                if (string.IsNullOrEmpty(printerDevice.ProductNumber))
                                {
                                    printerDevice.ProductNumber = resultProductNumber?.ToString();
                                }

                                if (string.IsNullOrEmpty(printerDevice.Name))
                                {
                                    printerDevice.Name = resultProductName?.ToString();
                                }

                                // Manufacturer gets a fixed name only when it is empty, and only
                                // when the result carried a product number.
                                if (string.IsNullOrEmpty(printerDevice.Manufacturer))
                                {
                                    printerDevice.Manufacturer = "HP";
                                }

                                success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetProductImageFileFromPIDS() => " + ex.Message);
                }
            }

            return success;
        }
        #endregion
    }
}
