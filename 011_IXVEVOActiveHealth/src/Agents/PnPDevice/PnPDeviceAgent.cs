/*
 * Gathers Plug and Play device records from the WMI class Win32_PnPEntity, merges them with the
 * records kept in a JSON state file, and passes the merged result to a collector.
 * CollectNewDataClasses calls GetNewDataClasses. That method reads the stored list, runs the
 * query, builds one record per row, and hands both lists to DataClassUtils.CombineEntries. The
 * merge's ToWrite list goes back into the state file, and its ToReturn list is what gets
 * collected. GetWmiQueryResult is virtual, so a subclass can supply the rows from another source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using log4net;

using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.DataClasses.PnPDevice;
using System.Diagnostics;

namespace IXVEVO.ActiveHealth.Agents.PnPDevice
{
    public class PnPDeviceAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPDeviceAgent));
        /// <summary>
        /// Statuses are matched in lower case. For example, "OK" becomes "ok" and is kept, while an
        /// unlisted value or a null status is stored as null.
        /// </summary>
        private static readonly List<string> VALID_STATUS = new List<string>
        {
            "ok", "degraded", "stressed", "unknown", "error",
            "pred fail", "starting", "stopping", "service",
            "nonrecover", "no contact", "lost comm"
        };

        public override string Name { get { return "PnPDevice"; } }

        public override Type DataClassType
        {
            get { return typeof(PnPDeviceDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return (WindowsEventCodes)300; }
        }

        // This methods only returns new data classes
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            // When the stored state deserializes to null, an empty list takes its place, so a run
            // with no earlier state still merges.
            List<PnPDeviceDataClass> storedDataClass =
                ((List<PnPDeviceDataClass>)DataClassUtils.DeserializeArrayFromJson<PnPDeviceDataClass>(agentStateFile))
                ?? new List<PnPDeviceDataClass>();

            PnPDeviceDataClass newDataClass;

            AgentDataQuery wmiResult;
            try
            {
                wmiResult = GetWmiQueryResult();
            }
            catch (Exception e)
            {
                var errorMessage = "Error while fetching values from WMI: " + e.Message;
                LOG.Warn(errorMessage, e);
                EventLogUtils.WriteEntryInEvents(
                    errorMessage,
                    EventLogEntryType.Warning,
                    (WindowsEventCodes)303);
                // A failed query returns nothing and leaves the state file as it was, because the
                // merge and write below are skipped.
                return new List<DataClass>();
            }

            List<PnPDeviceDataClass> scannedPnPDeviceList = new List<PnPDeviceDataClass>();

            string deviceStatus;
            try
            {
                while (wmiResult.MoveNext())
                {
                    try
                    {
                        deviceStatus = wmiResult.ReadString("Status");
                        // Only a non-null status is lowered, because ToLower on null would throw;
                        // a null status then falls through to null at the VALID_STATUS check.
                        if(deviceStatus != null)
                        {
                            deviceStatus = deviceStatus.ToLower();
                        }
                        // Every scanned row is marked "detected" and stamped with the current
                        // time.
                        newDataClass = new PnPDeviceDataClass
                        {
                            Detected = "detected",
                            DeviceName = wmiResult.ReadString("Name"),
                            DevicePnPID = wmiResult.ReadString("DeviceID"),
                            DeviceService = wmiResult.ReadString("Service"),
                            DeviceConfigurationError = wmiResult.ReadString("ConfigManagerErrorCode"),
                            DeviceStatus = VALID_STATUS.Contains(deviceStatus) ? deviceStatus : null,
                            DateTime = DateTime.Now
                        };
                        scannedPnPDeviceList.Add(newDataClass);
                    }
                    catch (Exception e)
                    {
                        LOG.Warn("Could not parse PnP Device", e);
                        EventLogUtils.WriteEntryInEvents(
                            string.Format("Could not parse PnP Device: {0}", e.ToString()),
                            EventLogEntryType.Warning,
                            (WindowsEventCodes)301);
                    }
                }
                
            }
            catch (Exception e)
            {
                LOG.WarnFormat("Error iterating on PnPDevices. Fetched {0} records. Exception is: {1}", scannedPnPDeviceList.Count, e.ToString());
                EventLogUtils.WriteEntryInEvents(
                    string.Format("Error iterating on PnPDevices. Fetched {0} records. Exception is: {1}", scannedPnPDeviceList.Count, e.ToString()),
                    EventLogEntryType.Warning,
                    (WindowsEventCodes)302);
            }

            MergedLists<PnPDeviceDataClass> mergeResult = DataClassUtils.CombineEntries<PnPDeviceDataClass>(storedDataClass, scannedPnPDeviceList);

            // Devices that disappeared are marked as missing; their timestamp is refreshed here.
            mergeResult.ToReturn.ForEach(dataClass =>
            {
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = DateTime.Now;
                }
            });

            if (mergeResult.ToWrite.Count > 0)
            {
                // Each item is upcast to DataClass so the typed list can be handed to the
                // versioned JSON writer.
                FileVersioning.Instance.AddJsonSerializable(agentStateFile, mergeResult.ToWrite.ConvertAll(new Converter<PnPDeviceDataClass, DataClass>((item) => item)));
            }
            else
            {
                // An empty merge result removes the state file instead of writing an empty list;
                // FileInfo.Delete does nothing when the file is absent.
                agentStateFile.Delete();
            }

            return mergeResult.ToReturn.ConvertAll(new Converter<PnPDeviceDataClass, DataClass>(obj => obj as DataClass ));
        }


        public override void CollectNewDataClasses(FileInfo agentStateFile, Commons.Interfaces.IDataClassCollector dataClassColector)
        {
            List<DataClass> newDataClasses = GetNewDataClasses(agentStateFile);

            // Only the merge's ToReturn entries reach the collector, one Collect call each.
            newDataClasses.ForEach(dataClass =>
            {
                dataClassColector.Collect(this, dataClass, true);
            });
        }

        public virtual AgentDataQuery GetWmiQueryResult()
        {
            return new AgentDataQuery(
                "SELECT * FROM Win32_PnPEntity"
            );
        }
    }
}
