/*
 * Counts pending updates and messages, and how many of each are critical, for the computer and for
 * attached printers, adding the totals to counters the caller passes by ref. Each method reaches
 * support-framework types only by assembly, type and member name through DynamicInvoke, and reads
 * every action item's properties the same way. It gets a service or collection object, pulls one
 * or more action item lists from it, and counts each item that is still open: no PersistantTime
 * and no Activity, with a few exceptions. For messages, a second pass over deleted, postponed or
 * applied history subtracts Tip messages already applied, then clamps the message count at zero.
 * The printer path picks its list-method names from the installed version string and closes the
 * service interface when it is done.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Diagnostics;
using System.Management;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SSF.Common;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;


namespace ProductConfig
{
    /// <summary>
    /// Static helpers with no fields of their own. The only state the two methods touch is the
    /// caller's ref counters and what the dynamically reached service objects return.
    /// </summary>
    internal class DevicesInfo
    {

        /// <summary>
        /// Adds the pending update and message totals for the computer to the ref counters, which
        /// the caller is expected to initialize. Only dordalioVersion 8 and 7 are handled; any other
        /// value leaves the counters unchanged. Every exception is caught and logged, so the
        /// counters may be partly incremented when the method returns. isChannelClosed is never set
        /// here.
        /// </summary>
        public static void GetPCData(int dordalioVersion, ref int pcUpdatePending, ref int pcMessagePending, ref int pcImportantUpdatePending, ref int pcImportantMessagePending, ref bool isChannelClosed)
        {
            // Any exception from a dynamic call, a cast or a ToString on a returned value jumps to
            // the catch. The counters keep whatever increments were already made.
            try
            {
                // The version 8 path works through the ServiceManager ServiceInterface object and
                // reads items as Common ActionItemBase properties.
                if (dordalioVersion == 8)
                {
                    String assemblyName = "IXVEVO.SupportFramework.ServiceManager";
                    String assemblyName2 = "IXVEVO.SupportFramework.Common";
                    String interfaceString = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                    String dordalioActionType = "IXVEVO.SupportFramework.Common.DORDALIOIssues.ActionItemBase";
                    // applyMessageGuidList holds the GUIDs of messages counted in the first pass,
                    // and only those can be subtracted later as applied tips.
                    // deleteMessageGuidList holds tip GUIDs found in the deleted and postponed
                    // lists, and those are never subtracted.
                    List<string> applyMessageGuidList = new List<string>();
                    List<string> deleteMessageGuidList = new List<string>();
                    // Get all the service actions
                    Object objServiceInterface = DynamicInvoke.Invoke(assemblyName, interfaceString, "Instance", null, null, true, false);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling GetAllIssues dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // GetAllIssues is called with a single null argument, not with an empty
                    // argument array.
                    IList actionItemsList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, "GetAllIssues", new object[] { null }, objServiceInterface);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("PC actionItemsList count:" + ((actionItemsList == null) ? "0" : actionItemsList.Count.ToString()), DebugLog.IndentType.None);
                    // An empty or missing issue list returns at once, so the deleted, postponed
                    // and applied handling and the final summary log are skipped.
                    if (actionItemsList == null || actionItemsList.Count <= 0)
                        return;

                    foreach (var item in actionItemsList)
                    {
                        object actionItem = item;

                        // ActionType is read twice and turned into a string for exact,
                        // case-sensitive comparison. An item can match at most one of "Update" and
                        // "Message".
                        Boolean isUpdateType = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionType", null, actionItem).ToString() == "Update";
                        Boolean isMessageType = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionType", null, actionItem).ToString() == "Message";
                        Boolean isCritical = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, actionItem).ToString() == "Critical";
                        // IsApplicable is unboxed straight to Boolean, unlike the other
                        // properties, which are turned into strings.
                        Boolean isApplicable = (Boolean)DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "IsApplicable", null, actionItem);
                        Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, actionItem);
                        Object objActivity = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Activity", null, actionItem);
                        Object objSPSize = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "SPSize", null, actionItem);
                        Object objSymptom = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Symptom", null, actionItem);

                        // A null property becomes an empty string, except SPSize, which defaults
                        // to "0". A missing size therefore counts as no payload, and the update is
                        // left out.
                        String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                        String Activity = (objActivity == null) ? "" : objActivity.ToString();
                        String SPSize = (objSPSize == null) ? "0" : objSPSize.ToString();
                        String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();
                        String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, actionItem).ToString();

                        // Counting rule: the item is applicable, has no PersistantTime, and its
                        // Activity is empty or equals "cancel" ignoring case. For example,
                        // Activity "Cancel" is counted, while Activity "applied" is not.
                        if (isApplicable && string.IsNullOrEmpty(PersistantTime) && (string.IsNullOrEmpty(Activity) || string.Compare(Activity, "cancel", true) == 0))
                        {
                            // An update with SPSize "0" is not counted. A critical update raises
                            // both the important counter and the general counter, so the important
                            // count is a subset of the total.
                            if (isUpdateType && SPSize != "0")
                            {
                                if (isCritical) pcImportantUpdatePending++;
                                pcUpdatePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[PC UPDATE] Title:" + Symptom + "; IsCritical:" + isCritical + "; IsApplicable:" + isApplicable + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity + "; SPSize:" + SPSize, DebugLog.IndentType.None);

                            }

                            // This is a separate test, not an else, but ActionType holds a single
                            // value, so an item adds to at most one of the two groups.
                            if (isMessageType)
                            {
                                // The GUID is recorded for every counted message, critical or not,
                                // so the applied-tip pass can match it later.
                                applyMessageGuidList.Add(GUID);
                                if (isCritical) pcImportantMessagePending++;
                                pcMessagePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[PC MESSAGE] Title:" + Symptom + "; IsCritical:" + isCritical + "; IsApplicable:" + isApplicable + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity, DebugLog.IndentType.None);

                            }

                        }

                    }

                    // Handle deleted/postponed messages
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling GetDeletedMessages dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // The deleted and postponed lists are both fetched before either one is
                    // walked, and either may be null.
                    IList deletedMessageList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, "GetDeletedMessages", null, objServiceInterface);
                    IList postponedMessageList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, "GetPostponedMessages", null, objServiceInterface);

                    // Deleted and postponed items are handled the same way. A Tip item with a
                    // non-empty PersistantTime has its GUID added to deleteMessageGuidList.
                    if (deletedMessageList != null && deletedMessageList.Count > 0)
                    {
                        foreach (object item in deletedMessageList)
                        {
                            Boolean isTipMessage = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, item).ToString() == "Tip";
                            String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, item).ToString();
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, item);
                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();

                            if (isTipMessage && !string.IsNullOrEmpty(PersistantTime))
                            {
                                deleteMessageGuidList.Add(GUID);
                            }
                        }
                    }
                    if (postponedMessageList != null && postponedMessageList.Count > 0)
                    {
                        foreach (object item in postponedMessageList)
                        {
                            Boolean isTipMessage = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, item).ToString() == "Tip";
                            String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, item).ToString();
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, item);
                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();

                            if (isTipMessage && !string.IsNullOrEmpty(PersistantTime))
                            {
                                deleteMessageGuidList.Add(GUID);
                            }
                        }
                    }

                    // handle applied tip messages
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling GetAppliedMessages dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // The applied list is walked later to subtract tips that were already acted
                    // on.
                    IList appliedMessageList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, "GetAppliedMessages", null, objServiceInterface);

                    //remove duplicate item (from different source actions, we only need one
                    for (int i = 0; i < appliedMessageList.Count - 1; )
                    {
                        String GUID1 = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, appliedMessageList[i]).ToString();
                        String GUID2 = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, appliedMessageList[i + 1]).ToString();
                        if (GUID1 == GUID2)
                        {
                            appliedMessageList.RemoveAt(i);
                        }
                        else
                            ++i;
                    }

                    // The debug count reflects the list after neighbouring duplicates were
                    // removed.
                    if (appliedMessageList != null && appliedMessageList.Count > 0)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("The applied message count:" + ((appliedMessageList == null) ? "0" : appliedMessageList.Count.ToString()), DebugLog.IndentType.None);

                        var appliedMessagesEnumerator = appliedMessageList.GetEnumerator();
                        while (appliedMessagesEnumerator.MoveNext())
                        {
                            var item = appliedMessagesEnumerator.Current;
                            Boolean isTipMessage = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, item).ToString() == "Tip";
                            String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, item).ToString();
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, item);
                            Object objSymptom = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Symptom", null, item);

                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                            String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();

                            // Subtraction rule: the item is a Tip, has a PersistantTime, does not
                            // appear in the deleted or postponed GUIDs, and was counted as pending
                            // in the first pass. For example, if 3 messages were counted and one
                            // of them shows up here as an applied tip, the count becomes 2. The
                            // important message counter is never reduced.
                            if (isTipMessage && !string.IsNullOrEmpty(PersistantTime) && !deleteMessageGuidList.Contains(GUID) && applyMessageGuidList.Contains(GUID))
                            {
                                pcMessagePending--;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[PC Applied tip message] Title:" + Symptom + "; PersistantTime:" + PersistantTime + "; GUID:" + GUID, DebugLog.IndentType.None);
                            }
                        }
                    }
                    // Floors the message count at zero in case more applied tips matched than were
                    // counted.
                    if (pcMessagePending < 0) pcMessagePending = 0;
                }

                // The version 7 path uses the Utilities assembly. Its collection object comes from
                // a call with an empty member name and no target, and the items are read as
                // Utilities ActionItem properties.
                if (dordalioVersion == 7)
                {
                    String assemblyName = "IXVEVO.SupportFramework.Utilities";
                    String collectionClassName = "IXVEVO.SupportFramework.Utilities.DORDALIOIssues.ActionItemCollection";
                    String dordalioActionType = "IXVEVO.SupportFramework.Utilities.DORDALIOIssues.ActionItem";
                    Object objActionItemCollection = DynamicInvoke.Invoke(assemblyName, collectionClassName, "", null, null);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling GetActionItems dynamically in ActionItemCollection", DebugLog.IndentType.None);

                    IList actionItemsList = (IList)DynamicInvoke.Invoke(assemblyName, collectionClassName, "GetActionItems", null, objActionItemCollection);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("PC actionItemsList count:" + ((actionItemsList == null) ? "0" : actionItemsList.Count.ToString()), DebugLog.IndentType.None);

                    // As in version 8, an empty or missing list returns before the summary log.
                    if (actionItemsList == null || actionItemsList.Count <= 0)
                        return;

                    var pscEnumerator = actionItemsList.GetEnumerator();
                    while (pscEnumerator.MoveNext())
                    {
                        var item = pscEnumerator.Current;
                        Boolean isCritical = DynamicInvoke.Invoke(assemblyName, dordalioActionType, "ActionImportance", null, item).ToString() == "Critical";
                        // In version 7, an item counts as an update when APInfoUrl is exactly
                        // "_UPDATE_". Every other open item counts as a message, with no
                        // applicability or size check.
                        Boolean isUpdateType = DynamicInvoke.Invoke(assemblyName, dordalioActionType, "APInfoUrl", null, item).ToString() == "_UPDATE_";
                        Object objPersistantTime = DynamicInvoke.Invoke(assemblyName, dordalioActionType, "PersistantTime", null, item);
                        Object objActivity = DynamicInvoke.Invoke(assemblyName, dordalioActionType, "Activity", null, item);
                        Object objSymptom = DynamicInvoke.Invoke(assemblyName, dordalioActionType, "Symptom", null, item);

                        String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                        String Activity = (objActivity == null) ? "" : objActivity.ToString();
                        String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();

                        // Here Activity must be empty. Unlike version 8, "cancel" is not accepted,
                        // and no deleted, postponed or applied subtraction follows.
                        if (string.IsNullOrEmpty(PersistantTime) && string.IsNullOrEmpty(Activity))
                        {
                            if (isUpdateType)
                            {

                                if (isCritical) pcImportantUpdatePending++;
                                pcUpdatePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[PC UPDATE] Title:" + Symptom + "; IsCritical:" + isCritical + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity, DebugLog.IndentType.None);

                            }
                            else
                            {
                                if (isCritical) pcImportantMessagePending++;
                                pcMessagePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[PC MESSAGE] Title:" + Symptom + "; IsCritical:" + isCritical + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity, DebugLog.IndentType.None);

                            }
                        }
                    }
                }
                // Written only when neither early return was taken. For a version other than 7 or
                // 8, it shows the caller's counters unchanged.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("PC message count:" + pcMessagePending + "; PC important message count:" + pcImportantMessagePending + "; PC update count:" + pcUpdatePending + "; PC important update count:" + pcImportantUpdatePending, DebugLog.IndentType.None);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The exception is not rethrown, so callers
                // cannot tell a failure from zero pending items.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetPCData:" + ex.Message, DebugLog.IndentType.None);
            }
        }


        /// <summary>
        /// Same contract as GetPCData, for printers. Only dordalioVersion 8 is handled. isChannelClosed
        /// is set to true only after Close succeeds, and any exception before that leaves it
        /// unchanged.
        /// </summary>
        public static void GetPrinterData(int dordalioVersion, ref int printerUpdatePending, ref int printerMessagePending, ref int printerImportantUpdatePending, ref int printerImportantMessagePending, ref bool isChannelClosed)
        {
            try
            {
                // Only version 8 does any work. For any other value, only the summary line runs.
                if (dordalioVersion == 8)
                {
                    String assemblyName = "IXVEVO.SupportFramework.ServiceManager";
                    String assemblyName2 = "IXVEVO.SupportFramework.Common";
                    String interfaceString = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                    // Every item property in this method is read as a Common DeviceActionItem,
                    // including the logged actions.
                    String dordalioActionType = "IXVEVO.SupportFramework.Common.Devices.DeviceActionItem";

                    // Instance is called here without the two extra flags passed in GetPCData. The
                    // same object serves all three list calls and the final Close.
                    Object objServiceInterface = DynamicInvoke.Invoke(assemblyName, interfaceString, "Instance", null, null);
                    // Holds the GUIDs of printer messages counted as pending. Only these can be
                    // reduced by the applied-tip pass.
                    List<string> messageActionItemGuidList = new List<string>();
                    String functionName1 = "GetDevicesUpdateListLocally";
                    String functionName2 = "GetDevicesMessageListLocally";
                    String functionName3 = "GetDevicesLoggedActionList";
                    String dordalioVer = Common.GetDORDALIOVersion;
                    // Versions from 8.0 up to but not including 8.1 use the shorter method names.
                    // For example, "8.0.5" selects GetDevicesUpdateLocally, while "8.1" or "8.2.3"
                    // keep GetDevicesUpdateListLocally. A version string that Version cannot parse
                    // throws into the catch, so nothing is counted and the channel is not closed.
                    if (new Version(dordalioVer).CompareTo(new Version("8.0")) >= 0 && new Version(dordalioVer).CompareTo(new Version("8.1")) < 0)
                    {
                        functionName1 = "GetDevicesUpdateLocally";
                        functionName2 = "GetDevicesMessageLocally";
                        functionName3 = "GetDevicesLoggedActions";
                    }

                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling " + functionName1 + " dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // The update and message lists are both fetched before either is walked, and
                    // either may be null and is then skipped.
                    IList devicesUpdatesList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, functionName1, null, objServiceInterface);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Printer updatesList count:" + ((devicesUpdatesList == null) ? "0" : devicesUpdatesList.Count.ToString()), DebugLog.IndentType.None);


                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling " + functionName2 + " dynamically in ServiceInterface", DebugLog.IndentType.None);
                    IList devicesMessagesList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, functionName2, null, objServiceInterface);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Printer messagesList count:" + ((devicesMessagesList == null) ? "0" : devicesMessagesList.Count.ToString()), DebugLog.IndentType.None);


                    if (devicesUpdatesList != null && devicesUpdatesList.Count > 0)
                    {
                        var pscEnumerator = devicesUpdatesList.GetEnumerator();
                        while (pscEnumerator.MoveNext())
                        {
                            var updateItem = pscEnumerator.Current;
                            Boolean isCritical = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, updateItem).ToString() == "Critical";
                            Boolean isActive = (Boolean)DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "IsActive", null, updateItem);
                            Object objActivity = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Activity", null, updateItem);
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, updateItem);
                            Object objSPSize = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "SPSize", null, updateItem);
                            Object objSymptom = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Symptom", null, updateItem);

                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                            String Activity = (objActivity == null) ? "" : objActivity.ToString();
                            // Unlike GetPCData, a missing SPSize becomes an empty string. That is
                            // not "0", so it does not stop the update from being counted.
                            String SPSize = (objSPSize == null) ? "" : objSPSize.ToString();
                            String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();

                            // Printer update rule: the item is active, SPSize is not "0", and both
                            // Activity and PersistantTime are empty. A critical update raises both
                            // counters.
                            if (isActive && SPSize != "0" && string.IsNullOrEmpty(Activity) && string.IsNullOrEmpty(PersistantTime))
                            {
                                if (isCritical) printerImportantUpdatePending++;
                                printerUpdatePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[Printer UPDATE] Title:" + Symptom + "; IsCritical:" + isCritical + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity + "; SPSize:" + SPSize, DebugLog.IndentType.None);

                            }
                        }

                    }

                    if (devicesMessagesList != null && devicesMessagesList.Count > 0)
                    {
                        var pscEnumerator = devicesMessagesList.GetEnumerator();
                        while (pscEnumerator.MoveNext())
                        {
                            var item = pscEnumerator.Current;
                            Boolean isCritical = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, item).ToString() == "Critical";
                            Boolean isActive = (Boolean)DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "IsActive", null, item);
                            Object objActivity = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Activity", null, item);
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, item);
                            Object objSymptom = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Symptom", null, item);

                            String Activity = (objActivity == null) ? "" : objActivity.ToString();
                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                            String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();
                            String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, item).ToString();


                            // Printer message rule: Activity and PersistantTime are empty. The
                            // IsActive value read above plays no part in this test.
                            if (string.IsNullOrEmpty(Activity) && string.IsNullOrEmpty(PersistantTime))
                            {
                                // The GUID is recorded before counting, so the applied-tip pass
                                // can recognise it.
                                messageActionItemGuidList.Add(GUID);

                                if (isCritical) printerImportantMessagePending++;
                                printerMessagePending++;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[Printer MESSAGE] Title:" + Symptom + "; IsCritical:" + isCritical + "; PersistantTime:" + PersistantTime + "; Activity:" + Activity, DebugLog.IndentType.None);

                            }
                        }
                    }


                    // Handle the Deleted/Postponed printer messages
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling " + functionName3 + " dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // The logged action list is the printer history. It is walked twice: first to
                    // collect deleted or postponed GUIDs and prune entries, then to subtract
                    // applied tips.
                    IList loggedActionList = (IList)DynamicInvoke.Invoke(assemblyName, interfaceString, functionName3, null, objServiceInterface);
                    List<string> deleteMessageGuidList = new List<string>();

                    if (loggedActionList != null && loggedActionList.Count > 0)
                    {
                        // remove duplicated items
                        // calcuate the deleted/posponed Guid list
                        for (int i = 0; i < loggedActionList.Count - 1; )
                        {
                            String Activity = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Activity", null, loggedActionList[i]).ToString();
                            String GUID1 = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, loggedActionList[i]).ToString();
                            String GUID2 = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, loggedActionList[i + 1]).ToString();

                            if (Activity.ToLower() == "deleted" || Activity.ToLower() == "postponed")
                            {
                                // Once a GUID is in this list, every later entry with that GUID is
                                // removed in this loop and excluded from subtraction in the next
                                // one.
                                deleteMessageGuidList.Add(GUID1); // previous applied items of that guid, need to skip
                            }

                            if (deleteMessageGuidList.Contains(GUID1) || GUID1 == GUID2)
                                loggedActionList.RemoveAt(i);
                            else
                                ++i;
                        }

                    }

                    // substract the deleted/postponed applied messages
                    if (loggedActionList != null && loggedActionList.Count > 0)
                    {
                        // Only the entries that survived pruning are considered here.
                        var loggedActionEnumerator = loggedActionList.GetEnumerator();
                        while (loggedActionEnumerator.MoveNext())
                        {
                            var item = loggedActionEnumerator.Current;
                            // The logged entry must be a "PrinterMessage" action, in addition to
                            // the Tip and GUID tests below.
                            Boolean isMessageType = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionType", null, item).ToString() == "PrinterMessage";
                            Boolean isTipMessage = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "ActionImportance", null, item).ToString() == "Tip";
                            String GUID = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Guid", null, item).ToString();
                            Object objPersistantTime = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "PersistantTime", null, item).ToString();
                            Object objSymptom = DynamicInvoke.Invoke(assemblyName2, dordalioActionType, "Symptom", null, item);

                            String PersistantTime = (objPersistantTime == null) ? "" : objPersistantTime.ToString();
                            String Symptom = (objSymptom == null) ? "" : objSymptom.ToString();

                            // Mirrors the PC rule: a Tip with a PersistantTime, not deleted or
                            // postponed, and counted earlier as pending lowers the message count
                            // by one. The important message counter is left as it is.
                            if (isMessageType && isTipMessage != false && !string.IsNullOrEmpty(PersistantTime) && !deleteMessageGuidList.Contains(GUID) && messageActionItemGuidList.Contains(GUID))
                            {
                                printerMessagePending--;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("[Printer Applied tip message] Title:" + Symptom + "; PersistantTime:" + PersistantTime + "; GUID:" + GUID, DebugLog.IndentType.None);
                            }
                        }
                    }

                    // Floors the printer message count at zero after the subtractions.
                    if (printerMessagePending < 0)
                        printerMessagePending = 0;

                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Calling Close dynamically in ServiceInterface", DebugLog.IndentType.None);
                    // Close is called only after all three list calls, since they share
                    // objServiceInterface. An exception in any earlier step skips both Close and
                    // the flag.
                    DynamicInvoke.Invoke(assemblyName, interfaceString, "Close", null, objServiceInterface);
                    isChannelClosed = true;
                }

                // Runs for every version value, so for a version other than 8 it reports the
                // caller's counters unchanged.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Printer message count:" + printerMessagePending + "; Printer important message count:" + printerImportantMessagePending + "; Printer update count:" + printerUpdatePending + "; Printer important update count:" + printerImportantUpdatePending, DebugLog.IndentType.None);

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and any counts already made stay in the
                // caller's variables.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetPrinterData:" + ex.Message, DebugLog.IndentType.None);
            }
        }

    }
}
