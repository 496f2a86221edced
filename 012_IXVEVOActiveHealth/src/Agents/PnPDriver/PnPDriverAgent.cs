/*
 * Collects third-party signed PnP driver records from WMI and reconciles them with the set saved
 * by the previous run. CollectNewDataClasses calls GetNewDataClasses, which loads the saved list
 * from the agent state file and reads each Win32_PnPSignedDriver row into a PnPDriverDataClass. It
 * merges old and new entries through DataClassUtils.CombineEntries, then rewrites or deletes the
 * state file and hands the merged return list to the collector. WMI failures are logged and
 * written to the Windows event log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.PnPDriver;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Agents.PnPDriver {
    /// <summary>
    /// This agent collects information about the signed PnP drivers on the host.
    /// </summary>
    public class PnPDriverAgent: Agent {
        private static readonly ILog LOG = LogManager.GetLogger(typeof (PnPDriverAgent));

        public override string Name { get { return "PnPDriver"; } }
        public override Type DataClassType { get { return typeof(PnPDriverDataClass); } }
        public override WindowsEventCodes DefaultErrorCode { get { return WindowsEventCodes.PNP_DRIVER_ERROR; } }

        /// <summary>
        /// Virtual so a derived agent can supply another query; any exception it throws is caught
        /// by the caller, which then returns an empty list.
        /// </summary>
        protected virtual AgentDataQuery GetWmiQuery() {
            return new AgentDataQuery("SELECT * FROM Win32_PnPSignedDriver");
        }

        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile) {
            // The helper's result is cast to List, so it must be a List or null; a null result (no
            // saved state) falls back to an empty history below.
            List<PnPDriverDataClass> previousCapturedDevices = (List<PnPDriverDataClass>) DataClassUtils.DeserializeArrayFromJson<PnPDriverDataClass>(agentStateFile);

            if (previousCapturedDevices == null) {
                previousCapturedDevices = new List<PnPDriverDataClass>();
            }

            AgentDataQuery wmiQuery;

            try {
                wmiQuery = GetWmiQuery();
            } catch (Exception ex) {
                string error = "Error while fetching values from WMI: " + ex.Message;
                LOG.Warn(error, ex);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Warning, WindowsEventCodes.PNP_DRIVER_WMI_READ_ERROR);
                // Returns before the merge, so the state file is left as it was when the query
                // cannot be created.
                return new List<DataClass>(0);
            }
            

            List<PnPDriverDataClass> values = new List<PnPDriverDataClass>();

            try {
                while (wmiQuery.MoveNext()) {
                    // Per-row try: a row that fails to read is logged and skipped, and the loop
                    // continues with the next one.
                    try {
                        object providerName = wmiQuery.ReadNullableString("DriverProviderName");
                        // The Microsoft check is exact and case-sensitive, while the Null check
                        // ignores case; e.g. "microsoft" would be kept and "NULL" skipped.
                        if (providerName == null || providerName.ToString().Equals("Microsoft") || providerName.ToString().Equals("Null", StringComparison.InvariantCultureIgnoreCase))
                            continue;     // Ignore all drivers that doesn't have a manufacturer set. 
                        
                        PnPDriverDataClass driver = new PnPDriverDataClass {
                            Detected = "detected",
                            Description = wmiQuery.ReadString("Description"),
                            DeviceID = wmiQuery.ReadString("DeviceID"),
                            ProviderName = providerName.ToString(),
                            Version = wmiQuery.ReadString("DriverVersion"),
                            DeviceClass = wmiQuery.ReadString("DeviceClass"),
                            DateTime = DateTime.Now
                        };

                        values.Add(driver);
                    } catch (Exception ex) {
                        LOG.Warn("Could not parse PnP Device", ex);
                        EventLogUtils.WriteEntryInEvents(String.Format("Could not parse PnP Device: {0}", ex.ToString()), EventLogEntryType.Warning, WindowsEventCodes.PNP_DRIVER_PARSE_ERROR);
                    }
                }
            } catch (Exception ex) {
                LOG.WarnFormat("Error iterating on PnPDrivers. Fetched {0} records. Exception is: {1}", values.Count, ex.ToString());
                EventLogUtils.WriteEntryInEvents(String.Format("Error iterating on PnPDrivers. Fetched {0} records. Exception is: {1}", values.Count, ex.ToString()), EventLogEntryType.Warning, WindowsEventCodes.PNP_DRIVER_WMI_ERROR);
            }

            {
                MergedLists<PnPDriverDataClass> diff = Commons.Utils.DataClassUtils.CombineEntries(previousCapturedDevices, values);

                // Set all missing devices as no longer known
                diff.ToReturn.ForEach(dataClass => {
                    if (dataClass.Detected == "missing") {
                        dataClass.DateTime = DateTime.Now;
                    }
                });

                // A null state file skips persistence, but the merged list is still returned; an
                // empty write list deletes the file rather than saving an empty one.
                if (agentStateFile != null) {
                    if(diff.ToWrite.Count > 0)
                        FileVersioning.Instance.AddJsonSerializable(agentStateFile, diff.ToWrite.ConvertAll(item => (DataClass)item));
                    else
                        agentStateFile.Delete();
                }
                    

                return diff.ToReturn.ConvertAll(obj => (DataClass)obj);
            }
        }

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector) {
            // Each merged entry is passed to the collector together with this agent and the flag
            // true.
            GetNewDataClasses(agentStateFile).ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }
    }
}
