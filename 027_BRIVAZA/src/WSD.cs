/*
 * Queries a warranty service for one or more devices and records each answer through
 * Utilities.writeHPSF_Registry and an IIS log entry. A constructor builds the device list from one
 * of three sources: the local machine, one given serial and product pair, or a list of "SN PN"
 * strings. It validates each device and posts a log entry for those rejected or skipped. Where
 * FullSNUtil supplies a full serial, that variant is queued too and remembered in a static
 * short-to-full map. run() then holds a machine-wide named mutex and, only when opt-in is "1" and
 * the list is non-empty, sends the devices in batches of ten to OSInteraction. Each reply goes
 * through HandleOSReply; when both the short and full serial answered, WarrantyData.SelectFirst
 * decides which is handled first and which form FullSNUtil keeps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Service.Utilities;

namespace BRIVAZA
{
    internal class WSD
    {
        /// <summary>
        /// Last start date stored by setRegWSD, as yyyyMMdd; static, so it is shared by all
        /// instances and overwritten by every device handled.
        /// </summary>
        public static string warrantyStartDate;
        /// <summary>
        /// Last end date, set by setRegDate only when the value name is WED.
        /// </summary>
        public static string warrantyEndDate;
        private static string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Set to "4" by run when no query is sent, either because of opt-out or an empty device
        /// list.
        /// </summary>
        public static string lastCheck;

        // Regkeys Initialized flag
        private static bool regInitialized = false;
        /// <summary>
        /// Named mutex: every WSD in any process on the machine that opens this name shares it, so
        /// run calls are serialized across processes. It is created without initial ownership.
        /// </summary>
        private static Mutex mut = new Mutex(false, "MutexWSD");

        /// <summary>
        /// Devices to query, read in list order by callEntitlementService; a full-serial entry is
        /// always added directly after its short-serial entry.
        /// </summary>
        private List<ProductInfo> products = new List<ProductInfo>();
        /// <summary>
        /// Short serial to full serial, static so it persists across instances; SortedList.Add
        /// throws ArgumentException if the same short serial is added twice in one process.
        /// </summary>
        private static SortedList<string, string> ShortSNToFullSN = new SortedList<string, string>();

        /// <summary>
        /// Queues the local machine's own serial and product number.
        /// </summary>
        public WSD()
        {
            // System information is gathered only for a local run whose serial is still unknown,
            // so values an earlier caller set are reused.
            if (!Utilities.isExternalSN && string.IsNullOrEmpty(Utilities.PCSerialNumber))
            {
                Utilities.getSysInformation();
            }

            string countryCode = Utilities.GetCountryBySN();
            bool isValidSNPN = Validation.IsValidSN(Utilities.PCSerialNumber)
                && Validation.IsValidPN(Utilities.PCProductNumber);

            // Three outcomes: valid and not yet accessed is queued; invalid posts validation error
            // "630"; valid but already accessed posts a plain log entry and queues nothing.
            if (!esAlreadyAccessed() && isValidSNPN)
            {
                products.Add(new ProductInfo(Utilities.PCSerialNumber, Utilities.PCProductNumber));
            }
            else if (!isValidSNPN)
            {
                IISLog.PostIISLog(
                    Utilities.PCSerialNumber,
                    Utilities.PCProductNumber,
                    countryCode,
                    "630",
                    "LocalFieldValidationError");
            }
            else
            {
                IISLog.PostIISLog(
                    Utilities.PCSerialNumber,
                    Utilities.PCProductNumber,
                    countryCode);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(Utilities.PCSerialNumber + " " + Utilities.PCProductNumber + " " + countryCode + " " + Utilities.getUser());
            }
        }

        /// <summary>
        /// Queues one given serial/product pair, plus its full-serial variant when one applies.
        /// </summary>
        public WSD(string serialNum, string productNum)
        {
            // Assumed external; reset to false only when machine info is gathered here and
            // matches, so if PCSerialNumber was already known the flag stays true even for the
            // machine's own serial.
            Utilities.isExternalSN = true;
            if (string.IsNullOrEmpty(Utilities.PCSerialNumber))
            {
                Utilities.getSysInformation();

                if (serialNum == Utilities.PCSerialNumber)
                {
                    Utilities.isExternalSN = false;
                }
            }

            string countryCode = Utilities.GetCountryBySN(serialNum);

            if (Validation.IsValidSN(serialNum) && Validation.IsValidPN(productNum))
            {
                if (!esAlreadyAccessed(serialNum))
                {
                    products.Add(new ProductInfo(serialNum, productNum));
                    // Both forms go in the same list, so both are queried and their replies
                    // compared in callEntitlementService.
                    var fullSNUtil = new FullSNUtil(serialNum);
                    string fullSN;
                    // The full variant is added only when UseFullSN yields one and
                    // SetUseFullSerial(false, true) also returns true.
                    if (fullSNUtil.UseFullSN(out fullSN) && fullSNUtil.SetUseFullSerial(false, true))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Add full SN to product list: " + fullSN);
                        }

                        products.Add(new ProductInfo(fullSN, productNum));
                        ShortSNToFullSN.Add(serialNum, fullSN);
                    }
                }
                else
                {
                    // Already-accessed devices are logged but not queued.
                    IISLog.PostIISLog(serialNum, productNum, countryCode);
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(serialNum + " " + productNum + " " + countryCode + " " + Utilities.getUser());
                }
            }
            else
            {
                IISLog.PostIISLog(
                    serialNum,
                    productNum,
                    countryCode,
                    "630",
                    "LocalFieldValidationError");
            }
        }

        /// <summary>
        /// Queues a list of "SN PN" strings, each handled like the single-pair constructor.
        /// </summary>
        public WSD(ArrayList testSNs)
        {
            Utilities.isExternalSN = true;
            //IIS log disabled for batch run WSD query
            if (testSNs.Count > 10)
                IISLog.DisableIISLog = true;
 
            if (string.IsNullOrEmpty(Utilities.PCSerialNumber))
            {
                Utilities.getSysInformation();
            }

            for (int i = 0; i < testSNs.Count; i++)
            {
                // Only the first two space-separated tokens are used; an entry without a space
                // gives one token and is skipped. A non-string element throws InvalidCastException
                // on the cast.
                string[] info = ((string)testSNs[i]).Split(' ');
                if (info == null || info.Length < 2)
                {
                    continue;
                }

                string sn = info[0];
                string pn = info[1];

                // A "_root" suffix marks the machine's own serial: "X_root" becomes "X" (five
                // characters removed) and is stored as PCSerialNumber, which later argument-less
                // GetCountryBySN calls and failure log entries use.
                if (sn.EndsWith("_root"))
                {
                    sn = sn.Substring(0, sn.Length - 5);
                    Utilities.PCSerialNumber = sn;
                }

                string countryCode = Utilities.GetCountryBySN(sn);

                if (Validation.IsValidSN(sn) && Validation.IsValidPN(pn))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(sn + " " + pn + " " + countryCode + " " + Utilities.getUser());
                    }

                    if (!esAlreadyAccessed(sn))
                    {
                        // Skips only an exact serial and product pair already queued; the same
                        // serial with a different product number is queued again.
                        bool productAlreadyExist = false;
                        foreach (var product in products)
                        {
                            if (product.SerialNumber.Equals(sn) && product.ProductNumber.Equals(pn))
                            {
                                productAlreadyExist = true;
                                break;
                            }
                        }

                        if (!productAlreadyExist)
                        {
                            products.Add(new ProductInfo(sn, pn));
                            var fullSNUtil = new FullSNUtil(sn);
                            string fullSN;
                            if (fullSNUtil.UseFullSN(out fullSN) && fullSNUtil.SetUseFullSerial(false, true))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Add full SN to product list: " + fullSN);
                                }

                                products.Add(new ProductInfo(fullSN, pn));
                                ShortSNToFullSN.Add(sn, fullSN);
                            }
                        } //end if
                    }
                    else
                    {
                        IISLog.PostIISLog(sn, pn, countryCode);
                    }
                }
                else
                {
                    IISLog.PostIISLog(
                        sn,
                        pn,
                        countryCode,
                        "630",
                        "LocalFieldValidationError");
                }
            }
        }

        /// <summary>
        /// Serializes the query across processes, initializes registry values for local runs, and
        /// queries only when opted in and the list is non-empty.
        /// </summary>
        public void run()
        {
            try
            {
                // Blocks with no timeout until any other holder releases; the finally block
                // releases it.
                mut.WaitOne();

                if ( DebugLog.IsDebug )
                {
                    DebugLog.LogDebugMessage("Process: " + Process.GetCurrentProcess().Id.ToString() + " has entered the mutex.");
                    DebugLog.LogDebugMessage($"Devices count ready for query: {products.Count}");
                }
                // Initialized registery only used in WDS application
                if ( !Utilities.isExternalSN && !regInitialized )
                {
                   Utilities.InitializeRegistry();
                }

                // The opt-in value gates all network traffic; without it nothing is queried and
                // lastCheck becomes "4".
                bool CanSendInfo = canSendInfo();
                bool esResult = true;

                bool isOsQueried = false;

                if ( DebugLog.IsDebug )
                {
                    DebugLog.LogDebugMessage("optin = " + CanSendInfo.ToString());
                }

                if ( CanSendInfo )
                {
                    if (products.Count > 0)
                    {
                        // The result is only logged; lastCheck is left unchanged whether the query
                        // succeeded or failed.
                        esResult = callEntitlementService();
                        if ( DebugLog.IsDebug )
                        {
                           DebugLog.LogDebugMessage("esResult = " + esResult.ToString());
                        }

                        isOsQueried = true;
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Device list is empty, no need to ping OS service");
                        }
                    }
                }

                if (isOsQueried == false)
                {
                    lastCheck = "4";
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Process: " + Process.GetCurrentProcess().Id.ToString() + " is releasing the mutex.");
                }
            }
            catch (Exception ex)
            {
                if ( DebugLog.IsDebug )
                {
                    DebugLog.LogDebugMessage("Run: " + ex.Message + "\r\n" + ex.StackTrace);
                }
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// True only when getOptin returns exactly "1"; any other value, including null, gives
        /// false.
        /// </summary>
        private bool canSendInfo()
        {
            bool retVal = false;

            if (Utilities.getOptin() == "1")
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// The empty default asks about the local machine. A device counts as accessed when
        /// getLastCheck returns 0.
        /// </summary>
        private bool esAlreadyAccessed(string sn = "")
        {
            int p = Utilities.getLastCheck(sn);

            return (p == 0);
        }

        /// <summary>
        /// Sends the queued devices in batches and dispatches each reply. It returns false if any
        /// batch gets no usable reply or an exception occurs; an exception also stops the remaining
        /// batches.
        /// </summary>
        private bool callEntitlementService()
        {
            // Started at method entry, so the elapsed time also includes building OSInteraction.
            var stopWatch = Stopwatch.StartNew();
            bool result = true;

            List<ProductInfo> toCheck = null;
            OSInteraction os = null;
            var elapsedTime = string.Empty;

            try
            {
                os = new OSInteraction(Utilities.getUser());

                // Ceiling of count / 10: 23 devices give 22 / 10 + 1 = 3 batches of 10, 10 and 3;
                // 10 give 1; 11 give 2.
                int steps = ( products.Count - 1 ) / 10 + 1;
                for (int i = 0; i < steps; i++)
                {
                    toCheck = new List<ProductInfo>();
                    //add at most 10 products
                    for (int j = 0; j < 10; j++)
                    {
                        // Ends the last, partial batch at the end of the list.
                        if (i * 10 + j == products.Count)
                        {
                            break;
                        }

                        if (toCheck.Contains(products[i * 10 + j]) == false)
                        {
                            toCheck.Add(products[i * 10 + j]);
                        }

                        // After the tenth item, if the next one is a full serial, it is pulled in
                        // as an eleventh so the short and full pair go in the same request. The
                        // next batch starts at that same index and includes it again.
                        if (j == 9 && i * 10 + j + 1 < products.Count && ShortSNToFullSN.Values.Contains(products[i * 10 + j + 1].SerialNumber))
                        {
                            toCheck.Add(products[i * 10 + j + 1]);
                        }
                    }

                    if (toCheck.Count != 0)
                    {
                        var request = new OSRequest();
                        request.Devices = toCheck;
                        var requestQuery = new OSRequestQuery();
                        string serialNumber = null;
                        // The country comes from the device only when the batch has one device;
                        // otherwise GetCountryBySN receives null.
                        if (toCheck.Count == 1)
                        {
                            serialNumber = toCheck[0].SerialNumber;
                        }
                        requestQuery.CountryCode = Utilities.GetCountryBySN(serialNumber);
                        var reply = os.QueryOS(request, requestQuery);
                        stopWatch.Stop();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage($@"Time taken for OSQuery: {stopWatch.Elapsed.ToString()}");
                        }
                        // Whole seconds, truncated: 2.7 s becomes "2".
                        int seconds = (int)stopWatch.Elapsed.TotalSeconds;
                        elapsedTime = seconds.ToString();
                        if (!string.IsNullOrEmpty(os.ErrorText) && DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage($"Error text in OSInteraction: " + os.ErrorText);
                        }

                        // No usable reply counts as failure. The code is "630" when the error text
                        // mentions FieldValidationError, otherwise "-1". The log entry uses the
                        // local machine's identity, while MsgCodes is written for every serial in
                        // the batch.
                        if (reply == null || reply.Devices == null || reply.Devices.Count == 0)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("No OSReply");
                            }

                            result = false;
                            var errorCode = "-1";
                            if (os.ErrorText.Contains("FieldValidationError"))
                                errorCode = "630";
                            IISLog.PostIISLog(
                                Utilities.PCSerialNumber,
                                Utilities.PCProductNumber,
                                Utilities.GetCountryBySN(),
                                errorCode,
                                os.ErrorText,
                                elapsedTime,
                                "0");
                            foreach (var p in toCheck)
                            {
                                Utilities.writeHPSF_Registry("MsgCodes", errorCode, p.SerialNumber);
                            }
                        }
                        else
                        {
                            //put messages in dictionary for simplicity
                            var messages = new Dictionary<string, WarrantyResponseV2>();
                            // Replies for serials in the short/full map, in either form, are held
                            // back for pairing; all others are handled immediately.
                            foreach (var msg in reply.Devices)
                            {
                                if (ShortSNToFullSN.Keys.Contains(msg.SerialNumber) || ShortSNToFullSN.Values.Contains(msg.SerialNumber))
                                {
                                    messages.Add(msg.SerialNumber, msg);
                                }
                                else
                                {
                                    //if no corresponding full SN returned, use short SN.
                                    HandleOSReply(elapsedTime, msg);
                                }
                            }

                            //compares the messages of the two corresponding SNs, determines which will be used
                            foreach (var pair in ShortSNToFullSN)
                            {
                                // The map is static and covers every pair, so a pair may match
                                // replies from this batch only. Three cases follow: both forms
                                // answered, only short, or only full.
                                if (messages.ContainsKey(pair.Key) && messages.ContainsKey(pair.Value))
                                {
                                    var mShort = messages[pair.Key]; //short SN message
                                    var mFull = messages[pair.Value]; //full SN message

                                    LstServiceObligationHeader eShort = null;
                                    LstServiceObligationHeader eLong = null;
                                    // Only the first entitlement of each reply supplies the end
                                    // date compared below.
                                    if (mShort.Entitlements != null && mShort.Entitlements.Count > 0)
                                    {
                                        eShort = mShort.Entitlements[0];
                                    }

                                    if (mFull.Entitlements != null && mFull.Entitlements.Count > 0)
                                    {
                                        eLong = mFull.Entitlements[0];
                                    }

                                    var fullSNUtil = new FullSNUtil(pair.Key);

                                    var shortSNData = new WarrantyData()
                                    {
                                        MsgCodes = mShort.MsgCodes,
                                        WarrantyEndDate = HPSFDate.ConverToDateTime(eShort.WarrantyEndDate)
                                    };

                                    var fullSNData = new WarrantyData()
                                    {
                                        MsgCodes = mFull.MsgCodes,
                                        WarrantyEndDate = HPSFDate.ConverToDateTime(eLong.WarrantyEndDate)
                                    };

                                    // True picks the full serial. Both replies are handled, the
                                    // chosen one first. SetUseFullSerial's first argument records
                                    // which serial form is kept.
                                    if (WarrantyData.SelectFirst(fullSNData, shortSNData))
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Select full SN: " + pair.Value);
                                        }

                                        HandleOSReply(elapsedTime, mFull);
                                        HandleOSReply(elapsedTime, mShort);
                                        fullSNUtil.SetUseFullSerial(true, false);
                                    }
                                    else
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Select short SN: " + pair.Key);
                                        }

                                        HandleOSReply(elapsedTime, mShort);
                                        HandleOSReply(elapsedTime, mFull);
                                        fullSNUtil.SetUseFullSerial(false, false);
                                    }
                                }
                                else if (messages.ContainsKey(pair.Key))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Only short SN exist in OS reply: " + pair.Key);
                                    }

                                    HandleOSReply(elapsedTime, messages[pair.Key]);
                                }
                                else if (messages.ContainsKey(pair.Value))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Only full SN exist in OS reply: " + pair.Value);
                                    }

                                    HandleOSReply(elapsedTime, messages[pair.Value]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in performOSQuery(): " + ex.Message);
                }

                result = false;

                Utilities.getSysInformation();
                IISLog.PostIISLog(
                    Utilities.PCSerialNumber, 
                    Utilities.PCProductNumber, 
                    Utilities.GetCountryBySN(), 
                    "",
                    ex.Message,
                    elapsedTime,
                    "0");
            }

            if (!result)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Fail to perform OS query");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Status codes "21", "22" and "25" count as subscriptions; null or any other code does
        /// not.
        /// </summary>
        private bool IsSubscription(string statusCode)
        {
            return new string[] { "21", "22", "25" }.Contains(statusCode);
        }

        /// <summary>
        /// Writes one device's reply. The first entitlement decides the warranty type, status and
        /// dates. Countries, MsgCodes and User_Check_Date are written for every reply, and one log
        /// entry is posted per device.
        /// </summary>
        private void HandleOSReply(string elapsedTime, WarrantyResponseV2 osReply)
        {
            string state = string.Empty;

            string serialNum = osReply.SerialNumber;
            string productNum = osReply.ProductNumber;

            Utilities.readRegistryValueHKLM(serialNum, "StatusCode");

            LstServiceObligationHeader serviceSubscription = null;
            // A null entitlement list is treated as empty.
            if (osReply.Entitlements?.Any() == true)
            {
                serviceSubscription = osReply.Entitlements.First();
            }

            // When there are no valid entitlements, This is to check whether there is an error in get entitlements
            if (serviceSubscription == null)
            {
                // With no entitlement, only the shared tail below runs, and the log carries the
                // reply's State whatever its value.
                state = osReply.State;
            }
            if (serviceSubscription != null)
            {
                // Non-subscription statuses write type data: type 5 writes only WarrantyType;
                // other types also write the serialized SupportCode list and StatusCode.
                // Subscription statuses skip all three values.
                if (!IsSubscription(serviceSubscription.StatusCode?.ToString()))
                {
                    if (serviceSubscription.WarrantyType.HasValue && serviceSubscription.WarrantyType == 5)
                    {
                        Utilities.writeHPSF_Registry("WarrantyType", serviceSubscription.WarrantyType.ToString(), serialNum);
                    }
                    else
                    {
                        Utilities.writeHPSF_Registry("SupportCode", SerializeUtils.Serialize<IList<string>>(osReply.SupportCode), serialNum);
                        Utilities.writeHPSF_Registry("WarrantyType", serviceSubscription.WarrantyType?.ToString(), serialNum);
                        Utilities.writeHPSF_Registry("StatusCode", serviceSubscription.StatusCode?.ToString(), serialNum);
                    }
                }

                if (!string.IsNullOrEmpty(osReply.State) && DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Error text for device {serialNum}: {osReply.StatusDetail}");
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Write reg keys for device: {serialNum}");
                }
                // Records the check date for any device that has an entitlement.
                Utilities.writeHPSF_Registry("WSD_Check", Utilities.getCurrentDate(), serialNum);

                // Type 5 writes source and status "4" and no dates; WSD_Source is written with an
                // empty serial here.
                if (serviceSubscription.WarrantyType == 5)
                {
                    Utilities.writeHPSF_Registry("WSD_Source", "4", "");
                    Utilities.writeHPSF_Registry("HPEWS_Status", "4", serialNum);
                }
                else
                {
                    string warrStartDate = serviceSubscription.WarrantyStartDate;
                    string warrEndDate = serviceSubscription.WarrantyEndDate;

                    // Types 2, 3 and 4 store the first entitlement's end date as CED. The start
                    // and end dates then come from the first type-1 entitlement, if any; otherwise
                    // they stay those of the first entitlement.
                    if (serviceSubscription.WarrantyType == 3 || serviceSubscription.WarrantyType == 4 || serviceSubscription.WarrantyType == 2)
                    {
                        //warranty end date has nothing to do with WSD
                        setRegDate("CED", serviceSubscription.WarrantyEndDate, serialNum);

                        // All 3 entitlements, check hardware's WarrantyStartDate
                        if (osReply.Entitlements?.Count >= 1)
                        {
                            foreach (var item in osReply.Entitlements)
                            {
                                if (item.WarrantyType.HasValue && item.WarrantyType == 1)
                                {
                                    warrStartDate = item.WarrantyStartDate;
                                    warrEndDate = item.WarrantyEndDate;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other types clear CED directly, since setRegDate would skip an empty
                        // value.
                        Utilities.writeHPSF_Registry("CED", "", serialNum);
                    }

                    if (!string.IsNullOrEmpty(warrStartDate))
                    {
                        // Stored only when the date parses; otherwise warrStartDate keeps the raw
                        // text for the isValidDate check below.
                        DateTime wsd = HPSFDate.ConverToDateTime(warrStartDate);
                        if (wsd != DateTime.MinValue)
                        {
                            warrStartDate = wsd.ToString("yyyyMMdd", new CultureInfo("en-US"));
                            setRegWSD(warrStartDate, serialNum);
                        }
                    }
                    
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("esWSD = " + warrStartDate);
                    }

                    if (Utilities.isValidDate(warrStartDate))
                    {
                        var warrantyData = new WarrantyData()
                        {
                            MsgCodes = osReply.MsgCodes
                        };

                        // HPEWS_Status is "1" either way; WSD_Source is "3" when WarrantyData
                        // finds no error in MsgCodes, otherwise "2".
                        if (warrantyData.HasNoError)
                        {
                            Utilities.writeHPSF_Registry("HPEWS_Status", "1", serialNum);
                            Utilities.writeHPSF_Registry("WSD_Source", "3", serialNum);
                        }
                        else
                        {
                            Utilities.writeHPSF_Registry("HPEWS_Status", "1", serialNum);
                            Utilities.writeHPSF_Registry("WSD_Source", "2", serialNum);
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Invalid WSD: " + warrStartDate);
                        }
                        // Both status values are written with an empty serial in this branch.
                        Utilities.writeHPSF_Registry("HPEWS_Status", "0", "");
                        Utilities.writeHPSF_Registry("WSD_Source", "0", "");
                    }

                    // Skipped inside setRegDate when the end date is empty or does not parse.
                    setRegDate("WED", warrEndDate, serialNum);
                }
            }
            Utilities.writeHPSF_Registry("Countries", osReply.Countries, serialNum);
            Utilities.writeHPSF_Registry("MsgCodes", osReply.MsgCodes, serialNum);
            Utilities.writeHPSF_Registry("User_Check_Date", Utilities.getCurrentDate(), serialNum);

            // Only these states replace state; for any other state, a device with an entitlement
            // is logged with an empty state.
            if ("UN".Equals(osReply.State) || "CA".Equals(osReply.State) || "OH".Equals(osReply.State) || "MI".Equals(osReply.State)
                || "LR".Equals(osReply.State) || "IA".Equals(osReply.State) || "CP".Equals(osReply.State))
            {
                state = osReply.State;
            }

            IISLog.PostIISLog(serialNum, productNum, Utilities.GetCountryBySN(serialNum), osReply.MsgCodes, state, elapsedTime, "0");
        }

        //To convert the date to standard format yyyyMMdd
        public void setRegDate(string regName, string dateTime, string sn = "")
        {
            // Stores a date in yyyyMMdd form: eight digits, year then month then day. The en-US
            // culture keeps the Gregorian calendar and Western digits on any machine. An empty or
            // unparseable input writes nothing. Because the name comparison ignores case, "wed"
            // also updates warrantyEndDate.
            if (string.IsNullOrEmpty(dateTime))
            {
                return;
            }

            DateTime date = HPSFDate.ConverToDateTime(dateTime);
            if (date != DateTime.MinValue)
            {
                string retValue = date.ToString("yyyyMMdd", new CultureInfo("en-US"));
                Utilities.writeHPSF_Registry(regName, retValue, sn);

                if (string.Compare(regName, "WED", true) == 0)
                {
                    warrantyEndDate = retValue;
                }
            }
        }
        //To write the WSD same as remediation API

        public void setRegWSD(string date, string sn = "")
        {
            // Writes the date as given, without reformatting; HandleOSReply passes it already in
            // yyyyMMdd form. It also updates the static warrantyStartDate.
            Utilities.writeHPSF_Registry("WSD", date, sn);
            warrantyStartDate = date;
        }
    }
}
