/*
 * Gathers printer, driver and network facts for diagnostics and interprets them. A Windows Runtime
 * query lists the installed print queues as PrintQueue records. PnP device queries and device
 * container lookups then fill further fields into those same records in place, and registry reads
 * add per-queue PnP data. Model numbers are cut out of display names and matched by substring
 * against queue, driver and container fields. IPv6 neighbour entries are checked and added per
 * qualifying adapter, driver packages are downloaded to the temp folder with retries and unzipped
 * there, and status strings map onto enums.
 */
using Ixvevo.PrintScanDoctor.Issues.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Ixvevo.DataCollection;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using System.IO;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Stateless helpers: every member is static and no fields are kept, so results depend only on
    /// arguments and on what the system reports at the moment of the call.
    /// </summary>
    internal static class CommonUtil
    {
        /// <summary>
        /// Reads one value from the PnPData subkey under the printer's key in the Print\Printers
        /// registry branch; the printer name becomes part of the registry path.
        /// </summary>
        internal static string ReadRegistryPnpData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName + ", key=" + key);
            string value = string.Empty;
            // A null or empty name would point the path at the Printers key itself, so it returns
            // "" without reading the registry.
            if (string.IsNullOrEmpty(strPrinterName))
            {
                return value;
            }
            string readpath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\" + strPrinterName + "\\PnPData";

            // If RegistryUtil.GetRegistryValue throws, the exception is only logged and value
            // keeps its empty default, so callers cannot tell a failed read from a missing value.
            try
            {
                value = RegistryUtil.GetRegistryValue(readpath, key);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit(' ');
            return value;
        }

        /// <summary>
        /// Returns "" without touching the registry for queues that
        /// PrintQueueHelper.IsStandardOSPrintQueue accepts; only other queues are looked up under
        /// PnPData\HardwareID.
        /// </summary>
        internal static string GetHardwareId(string strPrinterName)
        {
            string result = "";
            if (!PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName))
                result = ReadRegistryPnpData(strPrinterName, "HardwareID");
            return result;
        }

        /// <summary>
        /// Reads the DeviceInstanceId value from the queue's PnPData subkey; returns "" when the
        /// name is empty or the read fails.
        /// </summary>
        internal static string GetDeviceInstanceId(string strPrinterName)
        {
            return ReadRegistryPnpData(strPrinterName, "DeviceInstanceId");
        }

        /// <summary>
        /// Same pattern as ReadRegistryPnpData, but it reads directly from the printer's own key
        /// rather than its PnPData subkey.
        /// </summary>
        internal static string ReadPrintersRegistryData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName + ", key=" + key);
            string value = string.Empty;
            if (string.IsNullOrEmpty(strPrinterName))
            {
                return value;
            }
            string readpath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\" + strPrinterName;

            try
            {
                value = RegistryUtil.GetRegistryValue(readpath, key);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit(' ');
            return value;
        }

        /// <summary>
        /// Reads the "Printer Driver" value from the printer's own key, not from the PnPData
        /// subkey, so it goes through ReadPrintersRegistryData.
        /// </summary>
        internal static string GetPrinterDriverFromRegistry(string strPrinterName)
        {
            return ReadPrintersRegistryData(strPrinterName, "Printer Driver");
        }

        /// <summary>
        /// Returns the property's ToString() text, or "" when the key is absent or its value is
        /// null. No exception handling is done here, so any failure reaches the caller.
        /// </summary>
        internal static string ReadDeviceInfoPropertyStringValue(DeviceInformation deviceInfo, string key)
        {
            string result = string.Empty;
            object objValue = null;
            deviceInfo.Properties.TryGetValue(key, out objValue);
            if (objValue != null)
            {
                result = objValue.ToString();
            }
            return result;
        }

        /// <summary>
        /// Same lookup as ReadDeviceInfoPropertyStringValue, but for PnpObject properties. Errors
        /// are logged and then rethrown, so callers still see them; a missing key gives "".
        /// </summary>
        internal static string ReadPnpInfoPropertyStringValue(Windows.Devices.Enumeration.Pnp.PnpObject pnpObj, string key)
        {
            string result = string.Empty;
            try
            {
                object objValue = null;
                pnpObj.Properties.TryGetValue(key, out objValue);
                if (objValue != null)
                {
                    result = objValue.ToString();
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Joins a string-array property into one string, with each item followed by a comma, e.g.
        /// ["A","B"] gives "A,B,". An empty array gives "". A value that is not a string[] fails
        /// the cast with an exception, which is logged and rethrown.
        /// </summary>
        internal static string ReadPnpInfoPropertyStringValueArray(Windows.Devices.Enumeration.Pnp.PnpObject pnpObj, string key)
        {
            string result = string.Empty;
            try
            {
                object objValue = null;
                pnpObj.Properties.TryGetValue(key, out objValue);
                if (objValue != null)
                {
                    foreach (var item in (string[])objValue)
                    {
                        result += item.ToString() + ",";
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Projects GetInstalledPrintQueuesList onto queue names. The list is created only when the
        /// first queue is seen, so the result is null, not empty, when no queues are found or the
        /// query fails; callers must check for null.
        /// </summary>
        internal static List<string> GetInstalledPrintQueues()
        {
            List<string> queueList = null;

            List<PrintQueue> printQData = GetInstalledPrintQueuesList();
            // A null source list is turned into an empty sequence, so the loop simply does not run
            // and queueList stays null.
            foreach (PrintQueue pQueueData in printQData ?? Enumerable.Empty<PrintQueue>())
            {
                queueList = queueList ?? new List<string>();
                queueList.Add(pQueueData.QueueName);
            }

            return queueList;
        }

        /// <summary>
        /// Enumerates print queue device interfaces through DeviceInformation.FindAllAsync. Each
        /// result becomes a PrintQueue that carries the instance id, container id, display name,
        /// driver, port and default flag. Any failure is logged and the list built so far is
        /// returned; the list stays null when nothing was found.
        /// </summary>
        internal static List<PrintQueue> GetInstalledPrintQueuesList()
        {
            List<PrintQueue> printQList = null;

            try
            {
                // The async query runs on the thread pool and Wait blocks the calling thread until
                // it ends; a failure surfaces from Wait as an exception and is caught below.
                var getPrintQueuesTask = Task.Run(async () =>
                    await DeviceInformation.FindAllAsync(
                        "System.Devices.InterfaceClassGuid:=\"{0ecef634-6ef0-472a-8085-5ad023ecbccd}\"",
                        DeviceInfoVocabulary.RequestedPrintQueueAdditionalProperties)
                );
                getPrintQueuesTask.Wait();
                IEnumerable<Windows.Devices.Enumeration.DeviceInformation> foundPrintQueues = getPrintQueuesTask.Result;

                foreach (Windows.Devices.Enumeration.DeviceInformation deviceInfo in foundPrintQueues ?? Enumerable.Empty<Windows.Devices.Enumeration.DeviceInformation>())
                {
                    printQList = printQList ?? new List<PrintQueue>();

                    // Each property falls back to "" when absent, so every string field set here
                    // is non-null. The model-matching helpers rely on this when they call Contains
                    // on QueueName and DriverName.
                    string deviceInstanceId = ReadDeviceInfoPropertyStringValue(deviceInfo, "System.Devices.DeviceInstanceId");
                    string deviceContainerId = ReadDeviceInfoPropertyStringValue(deviceInfo, "System.Devices.ContainerId");
                    string deviceQueueName = ReadDeviceInfoPropertyStringValue(deviceInfo, "System.ItemNameDisplay");
                    string driverName = ReadDeviceInfoPropertyStringValue(deviceInfo, "System.DeviceInterface.PrinterDriverName");
                    string portName = ReadDeviceInfoPropertyStringValue(deviceInfo, "System.DeviceInterface.PrinterPortName");

                    printQList.Add(new PrintQueue()
                    {
                        QueueInstanceId = deviceInstanceId,
                        QueueContainerId = deviceContainerId,
                        QueueName = deviceQueueName,
                        DriverName = driverName,
                        PortName = portName,
                        IsDefault = deviceInfo.IsDefault
                    });
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return printQList;
        }

        /// <summary>
        /// Starts from GetInstalledPrintQueuesList and then enriches the matching entries with PnP
        /// device properties: parent, network flag, categories, manufacturer, driver date, version,
        /// description, provider, INF name and similar. Entries are updated in place, and the same
        /// list object is returned.
        /// </summary>
        internal static List<PrintQueue> PnPGetInstalledPrintQueuesList()
        {
            List<PrintQueue> updatedPrintQueueList = null;

            try
            {
                updatedPrintQueueList = GetInstalledPrintQueuesList();
                // With no base list there is nothing to attach PnP data to, so the PnP query is
                // skipped and null is returned.
                if (updatedPrintQueueList == null)
                {
                    LoggerUtil.LogInfo("GetInstalledPrintQueuesList return null list");
                    return updatedPrintQueueList;
                }

                // Finds PnP devices whose System.Devices.Parent contains "Print", asking for the
                // extra properties listed in DeviceInfoVocabulary. Like the interface query, it
                // blocks until the result is ready.
                var getPnpQueuesTask = Task.Run(async () =>
                    await Windows.Devices.Enumeration.Pnp.PnpObject.FindAllAsync(
                        Windows.Devices.Enumeration.Pnp.PnpObjectType.Device,
                        DeviceInfoVocabulary.RequestedPrintQueuePnPAdditionalProperties,
                        "System.Devices.Parent:~~\"Print\"")
                );
                getPnpQueuesTask.Wait();
                IEnumerable<Windows.Devices.Enumeration.Pnp.PnpObject> foundPnpQueues = getPnpQueuesTask.Result;

                foreach (var pnpObj in foundPnpQueues ?? Enumerable.Empty<Windows.Devices.Enumeration.Pnp.PnpObject>())
                {
                    // Stays "" when the PnP object lacks the name property, so such an object
                    // matches only a queue whose name is also empty.
                    string tempQueueName = string.Empty;
                    object objValue = null;
                    pnpObj.Properties.TryGetValue("{A45C254E-DF1C-4EFD-8020-67D146A850E0},14", out objValue);
                    if (objValue != null)
                    {
                        tempQueueName = objValue.ToString();
                    }

                    // Update additional info from PnP object
                    PrintQueue tmpPrintQ = updatedPrintQueueList.FirstOrDefault(qData => qData.QueueName == tempQueueName);
                    if (tmpPrintQ != null)
                    {
                        tmpPrintQ.Parent = ReadPnpInfoPropertyStringValue(pnpObj, "System.Devices.Parent");
                        tmpPrintQ.IsNetworkConnected = ReadPnpInfoPropertyStringValue(pnpObj, "System.Devices.IsNetworkConnected");
                        // CategoryIds is read as a string array and joined with trailing commas;
                        // an unexpected type throws here and ends the loop.
                        tmpPrintQ.Category = ReadPnpInfoPropertyStringValueArray(pnpObj, "System.Devices.CategoryIds");
                        tmpPrintQ.Manufacturer = ReadPnpInfoPropertyStringValue(pnpObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13");
                        tmpPrintQ.DriverDate = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2");
                        tmpPrintQ.DriverVersion = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3");
                        tmpPrintQ.DriverDesc = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4");
                        tmpPrintQ.DriverProvider = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9");
                        tmpPrintQ.DeviceClass = ReadPnpInfoPropertyStringValue(pnpObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9");
                        tmpPrintQ.InstallState = ReadPnpInfoPropertyStringValue(pnpObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36");
                        tmpPrintQ.DeviceHasProblem = ReadPnpInfoPropertyStringValue(pnpObj, "System.Devices.DeviceHasProblem");
                        tmpPrintQ.NotWorkingProperly = ReadPnpInfoPropertyStringValue(pnpObj, "System.Devices.NotWorkingProperly");
                        tmpPrintQ.PrinterDriverDirectory = ReadPnpInfoPropertyStringValue(pnpObj, "System.DeviceInterface.PrinterDriverDirectory");
                        tmpPrintQ.DriverInfName = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5");
                        tmpPrintQ.MatchingDeviceId = ReadPnpInfoPropertyStringValue(pnpObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8");
                        tmpPrintQ.DeviceClassGuid = ReadPnpInfoPropertyStringValue(pnpObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way leaves some entries enriched and others not; the partly
                // updated list is still returned.
                LoggerUtil.LogException(ex);
            }

            return updatedPrintQueueList;
        }

        /// <summary>
        /// Finds the queue by exact name, opens its device container by QueueContainerId and copies
        /// the container's model name and number into that PrintQueue. Because the entry is the
        /// list's own object, the passed list sees the change too. Returns null when no queue has
        /// that name. Nothing here catches exceptions, so query or lookup failures reach the
        /// caller.
        /// </summary>
        internal static PrintQueue GetDeviceContainerProperties(string printQueueName, List<PrintQueue> printQueueList = null)
        {
            // A caller that already has a list can pass it in to avoid a second device
            // enumeration.
            printQueueList = printQueueList ?? GetInstalledPrintQueuesList();
            PrintQueue printQueueData = printQueueList?.FirstOrDefault(qData => qData.QueueName == printQueueName);
            if (printQueueData != null)
            {
                var getContainerPnpTask = Task.Run(async () =>
                    await Windows.Devices.Enumeration.Pnp.PnpObject.CreateFromIdAsync(
                        Windows.Devices.Enumeration.Pnp.PnpObjectType.DeviceContainer,
                        printQueueData.QueueContainerId,
                        DeviceInfoVocabulary.RequestedContainerPnpProperties)
                );
                getContainerPnpTask.Wait();
                Windows.Devices.Enumeration.Pnp.PnpObject contPnpInfo = getContainerPnpTask.Result;

                if (contPnpInfo != null)
                {
                    // ModelName and DxpModelName are filled from the same System.Devices.ModelName
                    // property; DxpModelNumber is what IsModelNumberMatchingWithDxpModelName and
                    // the trimmed match search.
                    printQueueData.ModelName = ReadPnpInfoPropertyStringValue(contPnpInfo, "System.Devices.ModelName");
                    printQueueData.DxpModelName = ReadPnpInfoPropertyStringValue(contPnpInfo, "System.Devices.ModelName");
                    printQueueData.DxpModelNumber = ReadPnpInfoPropertyStringValue(contPnpInfo, "System.Devices.ModelNumber");
                }
            }
            return printQueueData;
        }

        /// <summary>
        /// Returns the first space-separated word that contains at least two digits. For non-USB
        /// names, only the text inside the first parentheses is searched. For example, "Printer
        /// 3755e-B2" yields "3755e-B2", and with excludeAlphaChars it yields "3755": the part
        /// before the first '-' is "3755e", and only its digits are kept. A name whose part before
        /// '-' has no digits, such as "XJ-2050", gives "" in that mode.
        /// </summary>
        internal static string ExtractModelNumber(string modelName, bool excludeAlphaChars = false, bool isUSBDevice = false)
        {
            string modelNumber = string.Empty;
            if (string.IsNullOrEmpty(modelName))
            {
                return modelNumber;
            }
            string tempName = modelName;
            // With both brackets present, Split yields at least two pieces and piece 1 is the text
            // after the first '(' up to the next bracket. For example, "Office (X 200) Jet"
            // narrows to "X 200".
            if (!isUSBDevice && tempName.Contains("(") && tempName.Contains(")"))
            {
                var splitStrings = tempName.Split(new char[] { '(', ')' });
                tempName = splitStrings[1];
            }

            // Only the first qualifying word is kept; e.g. "Series 12 300" gives "12", not "300".
            foreach (var subString in tempName.Split(' '))
            {
                if (IsModelNumber(subString))
                {
                    modelNumber = subString;
                    break;
                }
            }

            // When no word qualified, modelNumber is "" here and stays "" after the digit filter.
            if(excludeAlphaChars)
            {
                string tempModelNumber = "";
                modelNumber = modelNumber.Split('-')[0];
                string tmpModelNumberTrimed = modelNumber.Split('-')[0];
                for (int i = 0; i < tmpModelNumberTrimed.Length; i++)
                {
                    char c = tmpModelNumberTrimed[i];
                    if (char.IsDigit(c))
                        tempModelNumber += c.ToString();
                }
                modelNumber = tempModelNumber;
            }

            LoggerUtil.LogInfo("modelName=" + modelName + ", modelNumber=" + modelNumber);
            return modelNumber;
        }

        /// <summary>
        /// A word counts as a model number once two digits have been seen anywhere in it, not
        /// necessarily next to each other. "A1B2" returns true on reaching '2', while "M4" and ""
        /// return false.
        /// </summary>
        private static bool IsModelNumber(string substring)
        {
            if(string.IsNullOrEmpty(substring))
            {
                return false;
            }

            int numberCount = 0;
            string tmpStr = substring;
            for (int i = 0; i < tmpStr.Length; i++)
            {
                if (char.IsDigit(tmpStr[i]))
                {
                    numberCount++;
                }

                if (numberCount >= 2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Case-sensitive substring test of the model text against QueueName and DriverName. An
        /// empty or null model text never matches. Both fields must be non-null, which holds for
        /// entries built by GetInstalledPrintQueuesList.
        /// </summary>
        internal static bool IsModelMatchingWithPrintQueueData(PrintQueue queueData, string modelNameOrNumber)
        {
            if (!string.IsNullOrEmpty(modelNameOrNumber))
            {
                if (queueData.QueueName.Contains(modelNameOrNumber) || queueData.DriverName.Contains(modelNameOrNumber))
                {
                    LoggerUtil.LogInfo("Queue name/Driver name matching with Model name. modelNameOrNumber=" + modelNameOrNumber);
                    return true;
                }
            }

            LoggerUtil.LogInfo("Queue name/Driver name not matching with model name. modelNameOrNumber=" + modelNameOrNumber);
            return false;
        }

        /// <summary>
        /// Extracts a model number with the default rules, keeping letters and honouring
        /// parentheses, then checks it is a substring of DxpModelNumber. That field must already be
        /// filled, as GetDeviceContainerProperties does, or Contains has nothing to call on.
        /// Returns false when no model number can be extracted.
        /// </summary>
        internal static bool IsModelNumberMatchingWithDxpModelName(PrintQueue queueData, string modelName)
        {
            string modelNumber = CommonUtil.ExtractModelNumber(modelName);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                if (queueData.DxpModelNumber.Contains(modelNumber))
                {
                    LoggerUtil.LogInfo("Print Queue Dxp Model number matching with model number. modelNumber=" + modelNumber);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looser than the other two matches: the model number is reduced to the digits before its
        /// first '-'. For example, "3755e-B2" becomes "3755" and is searched in queue name, driver
        /// name and DxpModelNumber. Because of this, a different model sharing those digits also
        /// matches.
        /// </summary>
        internal static bool IsTrimmedModelNumberMatchingWithPrintQueueData(PrintQueue queueData, string modelName)
        {
            string trimmedModelNumber = CommonUtil.ExtractModelNumber(modelName, true);
            if (!string.IsNullOrEmpty(trimmedModelNumber))
            {
                if (queueData.QueueName.Contains(trimmedModelNumber) || queueData.DriverName.Contains(trimmedModelNumber) ||
                    queueData.DxpModelNumber.Contains(trimmedModelNumber))
                {
                    LoggerUtil.LogInfo("Trimmed model number matching with Queue data. trimmedModelNumber=" + trimmedModelNumber);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strips any surrounding square brackets, any text outside them such as a port, and any
        /// '%' zone suffix, then puts brackets back. For example, "[a::b%5]:80" and "a::b" both
        /// become bracketed forms without zone or port: "[a::b]". A null input throws.
        /// </summary>
        internal static string GetFormattedIpv6Address(string rawIpv6Address)
        {
            // Taking piece 1 after splitting on '[' drops everything before the first bracket.
            if (rawIpv6Address.Contains('['))
            {
                rawIpv6Address = rawIpv6Address.Split('[')[1];
            }

            if (rawIpv6Address.Contains(']'))
            {
                rawIpv6Address = rawIpv6Address.Split(']')[0];
            }

            if (rawIpv6Address.Contains('%'))
            {
                rawIpv6Address = rawIpv6Address.Split('%')[0];
            }

            return ("[" + rawIpv6Address + "]");
        }


        /// <summary>
        /// Splits a discovered device name into model name and host names. "host.local (Model 200)"
        /// gives hostname "host" and model "Model 200". "Model 200 [svc]" gives model "Model 200"
        /// and mdnsHostname "svc". Names with neither bracket return "" and both out values stay
        /// "".
        /// </summary>
        internal static string ExtractModelNameAndHostName(string deviceFullName, out string hostname, out string mdnsHostname)
        {
            string deviceModelName = "";
            hostname = "";
            mdnsHostname = "";

            if (string.IsNullOrEmpty(deviceFullName))
            {
                return deviceModelName;
            }

            // The '(' form is tested first, so a name containing both kinds of bracket is handled
            // as the parenthesised form.
            if (deviceFullName.Contains("("))
            {
                char[] splitIdentifier = { '(', ')' };
                var splitStrings = deviceFullName.Split(splitIdentifier);
                try
                {
                    // Only the label before the first '.' is kept, so a fully qualified name
                    // shrinks to its first label.
                    hostname = splitStrings[0].Trim().Split('.')[0];
                    deviceModelName = splitStrings[1].Trim();
                    // The shorter of the two parts is taken as the host name. This handles names
                    // written as "Model (host)" as well: "Model 200 (host)" first reads hostname
                    // "Model 200" and model "host", and the swap corrects it.
                    if(hostname.Length > deviceModelName.Length)
                    {
                        string tempStr = hostname;
                        hostname = deviceModelName;
                        deviceModelName = tempStr;
                    }
                }
                catch (Exception ex)
                {
                    // A '(' with no text after it still splits into two pieces, so this catch
                    // guards indexing; on failure the out values keep whatever was assigned before
                    // the exception.
                    LoggerUtil.LogException(ex);
                }
            }
            else if (deviceFullName.Contains("["))
            {
                char[] splitIdentifier = { '[', ']' };
                var splitStrings = deviceFullName.Split(splitIdentifier);
                try
                {
                    deviceModelName = splitStrings[0].Trim();
                    mdnsHostname = splitStrings[1].Trim();
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }

            return deviceModelName;
        }

        /// <summary>
        /// Inserts '-' before every character at an even index after the first, so a 12-character
        /// hex string becomes six dash-separated pairs; e.g. "0A1B2C" gives "0A-1B-2C". Input that
        /// already has separators is not cleaned and gets dashes in odd places.
        /// </summary>
        internal static string FormatMacAddress(string MacAddress)
        {
            string formattedMacAddress = "";
            if (!string.IsNullOrEmpty(MacAddress))
            {
                formattedMacAddress = new string(MacAddress.Select((x, i) => i > 0 && i % 2 == 0 ? new char[] { '-', x } : new char[] { x }).SelectMany(x => x).ToArray());
            }

            return formattedMacAddress;
        }

        /// <summary>
        /// Only interfaces that are up and whose connection name is exactly "wi-fi" or "ethernet",
        /// ignoring case, qualify. An adapter named, for example, "Ethernet 2" is skipped by both
        /// NDP-table methods.
        /// </summary>
        private static bool IsValidInterface(NetworkInterface nwInterface)
        {
            bool isValidInterface = false;
            if (nwInterface.OperationalStatus == OperationalStatus.Up)
            {
                if (nwInterface.Name.ToLower().Equals("wi-fi") || nwInterface.Name.ToLower().Equals("ethernet"))
                {
                    isValidInterface = true;
                }
            }
            return isValidInterface;
        }

        /// <summary>
        /// Asks PrintUtil whether the printer's IPv6 neighbour entry exists on each qualifying
        /// interface. It returns false at the first interface that reports it missing. The result
        /// is true only if at least one interface was checked and every checked interface reported
        /// it present. It stays false when no IPv6 address was resolved or no interface qualifies.
        /// </summary>
        internal static bool IsIpv6ExistingInNDPTable(string ipOrHostName)
        {
            LoggerUtil.LogEntry(' ');
            string ipv6Address;
            string macAddress;

            // PortUtil resolves the printer's IPv6 and MAC addresses once, up front; both are
            // reused for every interface below.
            PortUtil.GetIPV6AddressAndMacAddress(ipOrHostName, out ipv6Address, out macAddress);

            bool result = false;
            try
            {
                List<NetworkInterface> networkInterfaceDetailsList = new List<NetworkInterface>();
                // The list is filled in place, so it is never null here, even when the adapter
                // scan fails.
                GetAllIPV6WirelessAndNetworkAdapters(networkInterfaceDetailsList);
                if (networkInterfaceDetailsList != null)
                {
                    LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);
                    foreach (var nwInterface in networkInterfaceDetailsList)
                    {
                        if (IsValidInterface(nwInterface))
                        {
                            if (string.IsNullOrEmpty(ipv6Address) == false)
                            {
                                // The argument follows the "interface ipv6 show neighbors" form,
                                // quoting the interface name so names with spaces stay one
                                // argument.
                                result = PrintUtil.IsIPV6AlreadyExistinginNDPTable("interface ipv6 show neighbors \"" + nwInterface.Name + "\" " + ipv6Address);
                                if (result == false)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// Adds a persistent IPv6 neighbour entry, mapping the printer's address to its MAC
        /// address, on each qualifying interface where PrintUtil does not already report it.
        /// Nothing is done without a MAC address. The return value is the outcome of the last add
        /// attempted, so it is false when every interface already had the entry or no add was
        /// tried.
        /// </summary>
        internal static bool CheckAndAddIpv6DetailsToNDPTable(string ipOrHostName, Issue issue = null, DiagnosticsData diagnosticsData = null)
        {
            string ipv6Address;
            string macAddress;
            PortUtil.GetIPV6AddressAndMacAddress(ipOrHostName, out ipv6Address, out macAddress);

            bool cmdFound = false;
            try
            {
                List<NetworkInterface> networkInterfaceDetailsList = new List<NetworkInterface>();
                GetAllIPV6WirelessAndNetworkAdapters(networkInterfaceDetailsList);
                if (networkInterfaceDetailsList != null && !string.IsNullOrEmpty(macAddress))
                {
                    foreach (var nwInterface in networkInterfaceDetailsList)
                    {
                        if (IsValidInterface(nwInterface))
                        {
                            if (string.IsNullOrEmpty(ipv6Address) == false)
                            {
                                if (false == PrintUtil.IsIPV6AlreadyExistinginNDPTable("interface ipv6 show neighbors \"" + nwInterface.Name + "\"  " + ipv6Address))
                                {
                                    // store=persistent asks for the entry to be kept beyond the
                                    // current session, not only in the live table.
                                    cmdFound = PrintUtil.AddIPV6DetailsToNDPTableAsync("interface ipv6 add neighbors \"" + nwInterface.Name + "\"  " + ipv6Address + " " + macAddress + " store=persistent");
                                    // Each add attempt is reported to the optional issue
                                    // separately, so with several interfaces the issue receives
                                    // several fix results.
                                    issue?.UpdateFixResultInfo(cmdFound, DetectedProblemId.GroupKeyFailure, FixActionId.AddIPV6ToNDPTablePermanently);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return cmdFound;
        }
        /// <summary>
        /// Appends to the caller's list every adapter that supports IPv6 and whose type name
        /// contains "ethernet" or "wireless". The "wireless" branch skips names containing
        /// "virtualbox". Loopback and tunnel types are dropped, as are adapters whose description
        /// mentions Bluetooth or Wi-Fi Direct. Adapters added before a failure stay in the caller's
        /// list.
        /// </summary>
        private static void GetAllIPV6WirelessAndNetworkAdapters(List<NetworkInterface> networkInterfaceDetailsList)
        {
            LoggerUtil.LogEntry(' ');
            try
            {
                NetworkInterface[] nwInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                if (nwInterfaces != null)
                {
                    foreach (var nwInterface in nwInterfaces)
                    {
                        LoggerUtil.LogEntry("nwInterfaces available");
                        if (nwInterface.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            // The filter works on the lowercased enum name, so every
                            // NetworkInterfaceType member whose name contains "Ethernet" or
                            // "Wireless" passes this step.
                            string networkInterfaceType = nwInterface.NetworkInterfaceType.ToString();
                            LoggerUtil.LogEntry("networkInterfaceType=" + networkInterfaceType);
                            if (!string.IsNullOrEmpty(networkInterfaceType))
                            {
                                networkInterfaceType = networkInterfaceType.ToLower();
                                if (networkInterfaceType.Contains("ethernet") || (networkInterfaceType.Contains("wireless") && !nwInterface.Name.ToLower().Contains("virtualbox")))
                                {
                                    if ((nwInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback) && (nwInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                                    {
                                        string description = nwInterface.Description.ToLower();
                                        if (!description.Contains("bluetooth") && !description.Contains("wi-fi direct"))
                                        {
                                            networkInterfaceDetailsList.Add(nwInterface);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                networkInterfaceDetailsList = null;
                LoggerUtil.LogException(ex);
            }
        }

        /// <summary>
        /// Takes the text inside the first parentheses of the requested name and returns the first
        /// installed queue whose name contains it, case-sensitively. For example, "Shared (Model
        /// 200)" matches an installed "Model 200 Series". Returns null when the name has no
        /// brackets or nothing matches. If anything in the search throws, for instance on a null
        /// name, the failure is logged and null is returned.
        /// </summary>
        internal static string GetMatchingMopriaQueue(string queueName)
        {
            string matchingMopriaQueue = null;
            char startBracket = '(';
            char endBracket = ')';

            char[] splitIdentifier = { startBracket, endBracket };

            // The installed queue list is fetched before the bracket check, so even names that
            // cannot match cost a full queue enumeration.
            List<string> queueList = PrintScanDoctor.GetInstalledPrintQueues();

            try
            {
                if (queueName.Contains(startBracket) && queueName.Contains(endBracket))
                {
                    string mopriaModelNumber = queueName.Split(splitIdentifier)[1].Trim();
                    foreach (string tmpQueueName in queueList)
                    {
                        if (tmpQueueName.Contains(mopriaModelNumber))
                        {
                            matchingMopriaQueue = tmpQueueName;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return matchingMopriaQueue;
        }

        /// <summary>
        /// Exact, case-sensitive comparison against every installed queue name; a null or empty
        /// name returns false without enumerating queues.
        /// </summary>
        internal static bool IsValidPrintQueue(string requestedQueueName)
        {
            bool isValidQueue = false;

            if (string.IsNullOrEmpty(requestedQueueName))
            {
                return isValidQueue;
            }

            IEnumerable<string> queueList = PrintScanDoctor.GetInstalledPrintQueues();
            foreach (string installedQueueName in queueList ?? Enumerable.Empty<string>())
            {
                if (installedQueueName.Equals(requestedQueueName))
                {
                    isValidQueue = true;
                    break;
                }
            }
            return isValidQueue;
        }
        /// <summary>
        /// First tries the requested name as given; failing that, the name is resolved to a similar
        /// installed queue through GetMatchingMopriaQueue. On success the request object is changed
        /// in place so later steps use the installed queue's name. A null request yields a null
        /// name, both lookups fail, and false is returned.
        /// </summary>
        internal static bool IsValidPrintQueue(Enums.PsdrTestRequest psdrTestRequest)
        {
            string requestedQueueName = psdrTestRequest?.PrintQueueName;
            if (IsValidPrintQueue(requestedQueueName))
                return true;

            string matchingMopriaQueue = GetMatchingMopriaQueue(requestedQueueName);
            if (matchingMopriaQueue != null)
            {
                LoggerUtil.LogInfo($"Updating print queue name in the request from {psdrTestRequest.PrintQueueName} to {matchingMopriaQueue}");
                psdrTestRequest.PrintQueueName = matchingMopriaQueue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// "host.local (Model)" gives "host", the text before the first space or dot. "Model [svc]"
        /// gives "svc", the text inside the square brackets. Other names give "". The '(' form
        /// needs both parentheses, and it is checked before the square bracket form.
        /// </summary>
        internal static string ExtractHostNameFromModelName(string modelName)
        {
            LoggerUtil.LogEntry("modelName=" + modelName);
            string hostName = string.Empty;
            if (string.IsNullOrEmpty(modelName))
            {
                return hostName;
            }
            if (modelName.Contains("(") && modelName.Contains(")"))
            {
                var splitStrings = modelName.Split(new char[] { ' ', '.' });
                hostName = splitStrings[0].Trim();
            }
            else if (modelName.Contains("[") && modelName.Contains("]"))
            {
                var splitStrings = modelName.Split(new char[] { '[', ']' });
                hostName = splitStrings[1].Trim();
            }
            LoggerUtil.LogExit("hostName=" + hostName);
            return hostName;
        }

        /// <summary>
        /// Recursively deletes a folder directly under the user temp path; a folder that does not
        /// exist is skipped, and delete errors, such as files in use, are only logged.
        /// </summary>
        internal static void TryDeleteFolderFromTempDirectory(string folderName)
        {
            LoggerUtil.LogEntry(' ');
            bool isFolderDeleted = false;
            try
            {
                // Path.GetTempPath ends with a separator, so plain concatenation forms a valid
                // child path.
                string folderToBeDeleted = Path.GetTempPath() + folderName;
                if (Directory.Exists(folderToBeDeleted))
                {
                    Directory.Delete(folderToBeDeleted, true);
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"Folder delete operation was {isFolderDeleted}");
        }

        /// <summary>
        /// Unlike the folder variant, the given path is used as is and not combined with the temp
        /// path, so callers pass the full path such as the one TryDownloadDriverPackage returns.
        /// </summary>
        internal static void TryDeleteFileFromTempDirectory(string fileName)
        {
            LoggerUtil.LogEntry(' ');

            if (string.IsNullOrWhiteSpace(fileName))
                return;

            bool isFileDeleted = false;
            try
            {
                File.Delete(fileName);
                isFileDeleted = true;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"File delete operation was {isFileDeleted} for {fileName}");
        }

        /// <summary>
        /// Unzips the archive into a temp folder named after the archive file without its
        /// extension; e.g. "pkg.zip" goes to "&lt;temp&gt;pkg". Returns the folder through
        /// destinationFolder. If no file name can be derived, nothing is extracted,
        /// destinationFolder stays "" and true is still returned. Extraction failures are rethrown
        /// after LoggerUtil.AddErrorContext, not returned as false.
        /// </summary>
        internal static bool ExtractArchive(string archiveFileName, out string destinationFolder)
        {
            LoggerUtil.LogEntry(' ');
            bool isExtracted = true;
            destinationFolder = string.Empty;

            try
            {
                string fileNameAfterRemovingExtension = Path.GetFileNameWithoutExtension(archiveFileName);

                if (!string.IsNullOrEmpty(fileNameAfterRemovingExtension))
                {
                    // The old folder is removed first because ZipFile.ExtractToDirectory throws if
                    // a file it would write already exists; a leftover from an earlier run would
                    // otherwise make every later extraction fail.
                    TryDeleteFolderFromTempDirectory(fileNameAfterRemovingExtension);
                    destinationFolder = GetTempFolderPath() + fileNameAfterRemovingExtension;

                    ZipFile.ExtractToDirectory(archiveFileName, destinationFolder);
                }
            }
            catch (Exception e)
            {
                isExtracted = false;
                throw LoggerUtil.AddErrorContext(e);
            }
            LoggerUtil.LogExit($"isExtracted :  {isExtracted}");

            return isExtracted;
        }

        internal static string GetTempFolderPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Builds "&lt;value stored in e.Data under internalErrorKey&gt;[0x&lt;HResult in
        /// hex&gt;:&lt;message&gt;]". For example, a Data value "E12" with HResult -2146233088
        /// gives "E12[0x80131500:msg]". Without that key, only the bracketed part is returned.
        /// </summary>
        internal static string _GetInternalErrorString(Exception e, string internalErrorKey)
        {
            string internalErrorString = "";
            if (e.Data.Count > 0)
            {
                foreach (DictionaryEntry de in e.Data)
                {
                    if (de.Key.ToString().Equals(internalErrorKey))
                    {
                        internalErrorString = de.Value.ToString();
                    }
                }
            }
            // ToString("X") on a negative HResult prints its two's complement bits, so failure
            // codes appear as eight hex digits with no sign.
            internalErrorString += "[0x" + e.HResult.ToString("X") + ":" + e.Message + "]";

            return internalErrorString;
        }

        /// <summary>
        /// Concatenates one bracketed entry per exception; for an AggregateException, nested
        /// aggregates are flattened first so every leaf exception contributes in order.
        /// </summary>
        internal static string GetInternalErrorString(Exception ex, string internalErrorKey = "")
        {
            LoggerUtil.LogEntry(' ');

            string internalErrorString = "";

            if (ex is AggregateException)
            {
                /// If its AggregateException extract info recursively as there can be multiple inner exceptions.
                foreach (var e in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    internalErrorString += _GetInternalErrorString(e, internalErrorKey);
                }
            }
            else
            {
                internalErrorString += _GetInternalErrorString(ex, internalErrorKey);
            }

            LoggerUtil.LogExit("Return Value : " + internalErrorString);

            return internalErrorString;
        }

        /// <summary>
        /// The end marker is searched from the start of fullString, not after startString, so it
        /// must first occur after the start marker. For example, ("a[b]c", "[", "]") gives "b". A
        /// missing end marker or one before the start makes Substring throw, and the empty catch
        /// turns that into "".
        /// </summary>
        internal static string TryGetSubstring(string fullString, string startString, string endString)
        {
            // Look for substring bounded by startString and endString within fullString and return it.
            // Returns empty string in case of failure to find either of startString or endString or both.
            string retString = "";
            try
            {
                int beginIndex = fullString.IndexOf(startString);
                int startIndex = beginIndex + startString.Length;
                int endIndex = fullString.IndexOf(endString);

                // A missing start marker gives beginIndex -1 and skips Substring, returning "".
                if (beginIndex >= 0)
                    retString = fullString.Substring(startIndex, endIndex - startIndex);
            }
            catch (Exception)
            {

            }

            return retString;
        }

        /// <summary>
        /// Blocks until PsdrHelper.GetWMIPropertyValue finishes the query and returns the named
        /// property's value; a failure surfaces from Wait as an AggregateException for the caller
        /// to handle.
        /// </summary>
        public static string ReadWMIPropertyValue(string propertyValue, string wmiQuery)
        {
            LoggerUtil.LogEntry(' ');
            string result = "";
            var readWMITask = Task.Run(async () =>
            {
                return await PsdrHelper.GetWMIPropertyValue(propertyValue, wmiQuery);
            });
            readWMITask.Wait();
            result = readWMITask.Result;
            LoggerUtil.LogExit("result=" + result);
            return result;
        }

        /// <summary>
        /// Returns the UUID property of Win32_ComputerSystemProduct; any query failure is logged
        /// and gives "unknown", never an exception.
        /// </summary>
        internal static string ReadSystemUUID()
        {
            LoggerUtil.LogEntry(' ');
            string result = "unknown";
            try
            {
                result = ReadWMIPropertyValue("UUID", "SELECT * FROM Win32_ComputerSystemProduct");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                result = "unknown";
            }
            LoggerUtil.LogExit(' ');
            return result;
        }

        /// <summary>
        /// Returns the Caption property of Win32_OperatingSystem; like ReadSystemUUID, failures
        /// yield "unknown".
        /// </summary>
        internal static string ReadSystemOSName()
        {
            LoggerUtil.LogEntry(' ');
            string result = "unknown";
            try
            {
                result = ReadWMIPropertyValue("Caption", "SELECT * FROM Win32_OperatingSystem");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                result = "unknown";
            }
            LoggerUtil.LogExit(' ');
            return result;
        }

        /// <summary>
        /// Same slicing as TryGetSubstring, but it returns null rather than "" when either marker
        /// is missing or the end comes before the start. Both markers are still searched from the
        /// start of source.
        /// </summary>
        internal static string StringSlice(string source, string begin, string end)
        {
            LoggerUtil.LogEntry(' ');
            string slicedStr = null;
            try
            {
                int beginIndex = source.IndexOf(begin);
                int startIndex = beginIndex + begin.Length;
                int endIndex = source.IndexOf(end);
                if ((-1 == beginIndex) || (-1 == endIndex))
                {
                    LoggerUtil.LogInfo("Index not found");
                }
                else
                {
                    slicedStr = source.Substring(startIndex, endIndex - startIndex);
                }
            }
            catch (Exception exp)
            {
                LoggerUtil.LogException(exp);
            }

            LoggerUtil.LogExit(' ');
            return slicedStr;
        }

        /// <summary>
        /// Maps a status string onto PrinterStatus by exact, case-sensitive match. Unknown strings
        /// and null fall to the default and give unknown. A few inputs collapse onto an existing
        /// member instead of their own.
        /// </summary>
        internal static PrinterStatus PsdrGetPrinterStatusEnum(string printerStatus)
        {
            PrinterStatus status = PrinterStatus.unknown;
            switch (printerStatus)
            {
                case "ready":
                    status = PrinterStatus.ready;
                    break;

                case "inPowerSave":
                    status = PrinterStatus.inPowerSave;
                    break;

                case "deviceInteraction":
                    status = PrinterStatus.deviceInteraction;
                    break;

                case "processing":
                    status = PrinterStatus.processing;
                    break;

                case "shuttingDown":
                    status = PrinterStatus.shuttingDown;
                    break;

                case "cancelJob":
                    status = PrinterStatus.cancelJob;
                    break;

                case "unknown":
                    status = PrinterStatus.unknown;
                    break;

                case "mediaDryTimeWait":
                    status = PrinterStatus.mediaDryTimeWait;
                    break;

                case "closeDoorOrCover":
                    status = PrinterStatus.closeDoorOrCover;
                    break;

                case "trayEmptyOrOpen":
                    status = PrinterStatus.trayEmptyOrOpen;
                    break;

                case "trayEmpty":
                    status = PrinterStatus.trayEmpty;
                    break;

                case "unexpectedTypeInTray":
                    status = PrinterStatus.unexpectedTypeInTray;
                    break;

                case "BBCMediaDuplexNotSupported":
                    status = PrinterStatus.BBCMediaDuplexNotSupported;
                    break;

                case "mediaTooShortToAutoDuplex":
                    status = PrinterStatus.mediaTooShortToAutoDuplex;
                    break;

                case "jamInPrinter":
                    status = PrinterStatus.jamInPrinter;
                    break;

                case "carriageJam":
                    status = PrinterStatus.carriageJam;
                    break;

                case "cartridgeFailure":
                    status = PrinterStatus.cartridgeFailure;
                    break;

                // Reported with the same enum value as a generic open door or cover.
                case "closePrintheadLatchDoor":
                    status = PrinterStatus.closeDoorOrCover;
                    break;

                case "outputBinFull":
                    status = PrinterStatus.outputBinFull;
                    break;

                case "unexpectedSizeInTray":
                    status = PrinterStatus.unexpectedSizeInTray;
                    break;

                case "cartridgeInWrongOrder":
                    status = PrinterStatus.cartridgeInWrongOrder;
                    break;

                case "cartridgeEmpty":
                    status = PrinterStatus.cartridgeEmpty;
                    break;

                case "inkTooLowToPrime":
                    status = PrinterStatus.inkTooLowToPrime;
                    break;

                case "inkSystemFailed":
                    status = PrinterStatus.inkSystemFailed;
                    break;

                // Shares the insertOrCloseTray value with the plain "insertOrCloseTray" string
                // further down.
                case "insertOrCloseTray2":
                    status = PrinterStatus.insertOrCloseTray;
                    break;

                case "badDuplexerConnection":
                    status = PrinterStatus.badDuplexerConnection;
                    break;

                case "outputBinClosed":
                    status = PrinterStatus.outputBinClosed;
                    break;

                case "nonHPSupplyDetected":
                    status = PrinterStatus.nonHPSupplyDetected;
                    break;

                case "sizeMismatchInTray":
                    status = PrinterStatus.sizeMismatchInTray;
                    break;

                case "pickMotorStalled":
                    status = PrinterStatus.pickMotorStalled;
                    break;

                case "initializing":
                    status = PrinterStatus.initializing;
                    break;

                case "mediaUpsideDown":
                    status = PrinterStatus.mediaUpsideDown;
                    break;

                case "massStorageFilesFound":
                    status = PrinterStatus.massStorageFilesFound;
                    break;

                case "inputTrayFailedToDisengage":
                    status = PrinterStatus.inputTrayFailedToDisengage;
                    break;

                case "inputTrayFailedToEngage":
                    status = PrinterStatus.inputTrayFailedToEngage;
                    break;

                case "printFailure":
                    status = PrinterStatus.printFailure;
                    break;

                case "calibrating":
                    status = PrinterStatus.calibrating;
                    break;

                case "cartridgeAltered":
                    status = PrinterStatus.cartridgeAltered;
                    break;

                case "cartridgeCounterfeit":
                    status = PrinterStatus.cartridgeCounterfeit;
                    break;

                case "cartridgeCounterfeitQuestion":
                    status = PrinterStatus.cartridgeCounterfeitQuestion;
                    break;

                case "cartridgeExpired":
                    status = PrinterStatus.cartridgeExpired;
                    break;

                case "cartridgeMissing":
                    status = PrinterStatus.cartridgeMissing;
                    break;

                case "cartridgeMissingOrJam":
                    status = PrinterStatus.cartridgeMissingOrJam;
                    break;

                case "cartridgeRefilled":
                    status = PrinterStatus.cartridgeRefilled;
                    break;

                case "cartridgeVeryLow":
                    status = PrinterStatus.cartridgeVeryLow;
                    break;

                case "cartridgeLow":
                    status = PrinterStatus.cartridgeLow;
                    break;

                case "connectingToWeb":
                    status = PrinterStatus.connectingToWeb;
                    break;

                case "copying":
                    status = PrinterStatus.copying;
                    break;

                case "copyJobError":
                    status = PrinterStatus.copyJobError;
                    break;

                case "downloadingFromWeb":
                    status = PrinterStatus.downloadingFromWeb;
                    break;

                case "failedPrintHead":
                    status = PrinterStatus.failedPrintHead;
                    break;

                case "faxBusy":
                    status = PrinterStatus.faxBusy;
                    break;

                case "faxConnecting":
                    status = PrinterStatus.faxConnecting;
                    break;

                case "faxDialing":
                    status = PrinterStatus.faxDialing;
                    break;

                case "faxProcessing":
                    status = PrinterStatus.faxProcessing;
                    break;

                case "genuineHP":
                    status = PrinterStatus.genuineHP;
                    break;

                case "incompatibleConsumable":
                    status = PrinterStatus.incompatibleConsumable;
                    break;

                case "incompatiblePrintHead":
                    status = PrinterStatus.incompatiblePrintHead;
                    break;

                case "incorrectCartridge":
                    status = PrinterStatus.incorrectCartridge;
                    break;

                // Mapped onto incompatiblePrintHead, the same value as "incompatiblePrintHead".
                case "incorrectPrintHead":
                    status = PrinterStatus.incompatiblePrintHead;
                    break;

                case "missingPrintHead":
                    status = PrinterStatus.missingPrintHead;
                    break;

                case "misprint":
                    status = PrinterStatus.misprint;
                    break;

                case "replaceCartridgeOut":
                    status = PrinterStatus.replaceCartridgeOut;
                    break;

                case "singleCartridgeMode":
                    status = PrinterStatus.singleCartridgeMode;
                    break;

                case "unsupportedCartridge":
                    status = PrinterStatus.unsupportedCartridge;
                    break;

                case "upgrading":
                    status = PrinterStatus.upgrading;
                    break;

                case "usedConsumable":
                    status = PrinterStatus.usedConsumable;
                    break;

                case "scannerAdfDoorOpen":
                    status = PrinterStatus.scannerAdfDoorOpen;
                    break;

                case "scannerAdfEmpty":
                    status = PrinterStatus.scannerAdfEmpty;
                    break;

                case "scannerAdfJam":
                    status = PrinterStatus.scannerAdfJam;
                    break;

                case "supplyForwardIncompatible":
                    status = PrinterStatus.supplyForwardIncompatible;
                    break;

                case "calibrationRequired":
                    status = PrinterStatus.calibrationRequired;
                    break;

                case "leftDoorOpen":
                    status = PrinterStatus.leftDoorOpen;
                    break;

                case "insertOrCloseTray":
                    status = PrinterStatus.insertOrCloseTray;
                    break;

                case "antiTheftEnabledSupplyDetected":
                    status = PrinterStatus.antiTheftEnabledSupplyDetected;
                    break;

                case "printerError":
                    status = PrinterStatus.printerError;
                    break;

                case "scannerError":
                    status = PrinterStatus.scannerError;
                    break;

                case "defectiveMemory":
                    status = PrinterStatus.defectiveMemory;
                    break;

                case "insufficientMemory":
                    status = PrinterStatus.insufficientMemory;
                    break;

                case "memoryCardError":
                    status = PrinterStatus.memoryCardError;
                    break;

                case "memoryCardPhotosNotFound":
                    status = PrinterStatus.memoryCardPhotosNotFound;
                    break;

                case "upgradeFailed":
                    status = PrinterStatus.upgradeFailed;
                    break;

                case "faxBlocking":
                    status = PrinterStatus.faxBlocking;
                    break;

                case "faxSendError":
                    status = PrinterStatus.faxSendError;
                    break;

                case "faxT30CommError":
                    status = PrinterStatus.faxT30CommError;
                    break;

                case "faxErrorStorageFull":
                    status = PrinterStatus.faxErrorStorageFull;
                    break;

                case "faxReceiveError":
                    status = PrinterStatus.faxReceiveError;
                    break;

                case "scannerAdfMispick":
                    status = PrinterStatus.scannerAdfMispick;
                    break;

                case "tonerSealInPlace":
                    status = PrinterStatus.tonerSealInPlace;
                    break;

                case "rearShippingMaterialInPlace":
                    status = PrinterStatus.rearShippingMaterialInPlace;
                    break;

                case "scanToDestinationNotSet":
                    status = PrinterStatus.scanToDestinationNotSet;
                    break;

                case "printerMispick":
                    status = PrinterStatus.printerMispick;
                    break;

                case "installFuser":
                    status = PrinterStatus.installFuser;
                    break;

                case "replacePickRoller":
                    status = PrinterStatus.replacePickRoller;
                    break;

                default:
                    status = PrinterStatus.unknown;
                    break;
            }

            return status;
        }

        /// <summary>
        /// Case-sensitive mapping of the four severity names; any other text, including null or a
        /// different case such as "error", gives unknown.
        /// </summary>
        internal static StatusSeverity PsdrGetPrinterStatusSeverityEnum(string severity)
        {
            StatusSeverity status = StatusSeverity.unknown;
            switch (severity)
            {
                case "Info":
                    status = StatusSeverity.Info;
                    break;

                case "Warning":
                    status = StatusSeverity.Warning;
                    break;

                case "StrictWarning":
                    status = StatusSeverity.StrictWarning;
                    break;

                case "Error":
                    status = StatusSeverity.Error;
                    break;

                default:
                    status = StatusSeverity.unknown;
                    break;
            }

            return status;
        }

        /// <summary>
        /// Looks for statusCategoryValue among the ProductStatusAlertID&lt;N&gt; entries and
        /// returns true with index set to N on a hit; index stays 0 otherwise. The counter only
        /// advances when the entry for the current N is met. So ID2 is seen only if the dictionary
        /// enumerates it after ID1, and a matching N requires Severity&lt;N&gt; and
        /// AlertPriority&lt;N&gt; keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        internal static bool IsStatusCategoryInAlertID(string statusCategoryValue, Dictionary<string, string> printerStatusTable, out int index)
        {
            bool retVal = false;
            index = 0;
            int alertIDIndex = 1; //Printer may support upto 3 alerts starting from ProductStatusAlertID1 

            //Search for the ProductStatusAlertIDN in the dictionary and get the index
            foreach (var prodStatus in printerStatusTable)
            {
                if (prodStatus.Key == "ProductStatusAlertID" + alertIDIndex)
                {
                    string severityType = "Severity" + alertIDIndex;
                    string alertPriority = "AlertPriority" + alertIDIndex;

                    if (statusCategoryValue == prodStatus.Value)
                    {
                        index = alertIDIndex;
                        string severityStr = printerStatusTable[severityType];
                        string alertPriorityStr = printerStatusTable[alertPriority];
                        retVal = true;
                        break;
                    };

                    alertIDIndex++;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Accepts only text with exactly four dot-separated parts, or text containing ':', and
        /// then requires IPAddress.TryParse to succeed. A bare number such as "10", which TryParse
        /// alone would accept as IPv4, is rejected here; leading and trailing spaces are trimmed
        /// first.
        /// </summary>
        internal static bool ValidateIPAddress(string ipAddress)
        {
            LoggerUtil.LogEntry(' ');
            bool isValid = false;
            if (!string.IsNullOrWhiteSpace(ipAddress))
            {
                ipAddress = ipAddress.Trim();
                IPAddress outIpValue = IPAddress.None;
                var splitStrings = ipAddress.Split('.');
                if (4 == splitStrings.Length || ipAddress.Contains(":"))
                {
                    isValid = IPAddress.TryParse(ipAddress, out outIpValue);
                }
            }
            LoggerUtil.LogExit($"result={isValid}");
            return isValid;
        }

        /// <summary>
        /// Tries TryDownloadDriverPackage up to three times and stops at the first success.
        /// downloadedArchiveName holds the path from the last attempt, even when all three fail.
        /// </summary>
        internal static bool DownloadDriverPackage(string driverPackageDownloadLink, out string downloadedArchiveName)
        {
            LoggerUtil.LogEntry(' ');
            bool result = false;
            downloadedArchiveName = string.Empty;
            try
            {
                for (int i = 1; i <= 3; i++)
                {
                    // Assignment inside the condition is deliberate: result keeps the latest
                    // attempt's outcome so the loop can break on success.
                    if (result = TryDownloadDriverPackage(driverPackageDownloadLink, out downloadedArchiveName))
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                downloadedArchiveName = string.Empty;
            }
            LoggerUtil.LogInfo($"Download result = {result}");
            LoggerUtil.LogExit(' ');
            return result;
        }

        /// <summary>
        /// Saves the file at the link's last '/'-separated segment in the temp folder; for example,
        /// a link ending in "/pkg.zip" is saved to "&lt;temp&gt;pkg.zip". Returns true only if
        /// SmartDriverUtil.DownloadFile does not throw. The path is assigned before downloading, so
        /// it is still returned on failure.
        /// </summary>
        internal static bool TryDownloadDriverPackage(string driverPackageDownloadLink, out string downloadedArchiveName)
        {
            LoggerUtil.LogEntry(' ');
            downloadedArchiveName = "";
            bool result = false;
            try
            {
                downloadedArchiveName = GetTempFolderPath() + Path.GetFileName(driverPackageDownloadLink).Split('/').Last();
                SmartDriverUtil.DownloadFile(driverPackageDownloadLink, downloadedArchiveName);
                result = true;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit("downloadedArchiveName : " + downloadedArchiveName);

            return result;
        }

        /// <summary>
        /// Creates a PrinterInfo for the address and reads the family model name and product number
        /// from it. On failure the exception is logged and any value not yet read stays "", so
        /// modelname can be set while productNumber is empty.
        /// </summary>
        internal static void FetchModelNameAndProductNumber(string ipAddress, out string modelname, out string productNumber)
        {
            LoggerUtil.LogEntry(' ');
            modelname = string.Empty;
            productNumber = string.Empty;
            try
            {
                var collectorObj = new PrinterInfo(ipAddress);
                modelname = collectorObj.GetFamilyModelName();
                productNumber = collectorObj.GetProductNumber();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("modelName = " + modelname + ", productNumber = " + productNumber);
        }

        /// <summary>
        /// Blocks the calling thread for the given time by waiting on Task.Delay; -1 waits forever,
        /// and other negative values make Task.Delay throw, which Wait rethrows as an
        /// AggregateException.
        /// </summary>
        internal static void AddDelay(int timeOutInMilliSeconds)
        {
            Task.Run(async () => {
                await Task.Delay(timeOutInMilliSeconds);
            }).Wait();
        }
    }
}
