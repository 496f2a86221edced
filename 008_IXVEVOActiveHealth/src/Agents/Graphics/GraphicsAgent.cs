/*
 * Collects graphics adapter data from the WMI Win32_VideoController class and merges it with the
 * entries stored in the agent's state file. CollectNewDataClasses hands each result of
 * GetNewDataClasses to the collector. GetNewDataClasses reads the stored entries, checks once
 * whether desktop composition is on, and builds one GraphicsDataClass per WMI row. It then
 * combines the stored and current lists, stamps entries marked "missing" with the current time,
 * and rewrites or deletes the state file before returning the merged entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.Graphics;
using log4net;

namespace IXVEVO.ActiveHealth.Agents.Graphics
{
    public class GraphicsAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GraphicsAgent));

        public override string Name => "Graphics";

        public override Type DataClassType => typeof(GraphicsDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.GraphicsGeneric;

        /// <summary>
        /// Adds each entry from GetNewDataClasses to the collector in list order, with this agent
        /// passed as the source.
        /// </summary>
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            GetNewDataClasses(agentStateFile).ForEach(delegate(DataClass dataClass)
            {
                dataClassColector.Collect(this, dataClass);
            });
        }

        /// <summary>
        /// Returns the merged list of stored and current adapter entries. The state file is
        /// rewritten as a side effect only when the WMI query itself succeeds.
        /// </summary>
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            List<GraphicsDataClass> storedEntries = (List<GraphicsDataClass>)DataClassUtils.DeserializeArrayFromJson<GraphicsDataClass>(agentStateFile);
            // With no stored data, everything read now is treated as new.
            if (storedEntries == null)
            {
                storedEntries = new List<GraphicsDataClass>();
            }
            // A failed composition check is logged and leaves false on every entry, so collection
            // still goes on.
            bool isAeroEnabled = false;
            try
            {
                isAeroEnabled = GetAeroInfo();
            }
            catch (Exception ex)
            {
                string message = "Exception while finding if Aero is enabled: " + ex.Message;
                GraphicsAgent.LOG.Warn(message, ex);
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.GraphicsCouldNotAquireIfAeroIsEnabled);
            }
            List<GraphicsDataClass> currentEntries = new List<GraphicsDataClass>();
            AgentDataQuery wmiQueryResult;
            try
            {
                wmiQueryResult = GetWmiQueryResult();
            }
            catch (Exception ex2)
            {
                string queryMessage = "Error while fetching values from WMI: " + ex2.Message;
                GraphicsAgent.LOG.Warn(queryMessage, ex2);
                EventLogUtils.WriteEntryInEvents(queryMessage, EventLogEntryType.Warning, WindowsEventCodes.GraphicsCouldNotQueryWMI);
                // Returns early without touching the state file, so stored entries are neither
                // merged nor deleted when WMI cannot be queried.
                return new List<DataClass>();
            }
            int horizontalResolution;
            int verticalResolution;
            try
            {
                while (wmiQueryResult.MoveNext())
                {
                    // The per-row try drops only a row that fails to parse. The outer try keeps
                    // the rows already read if the enumeration itself fails.
                    try
                    {
                        GraphicsDataClass graphicsDataClass = new GraphicsDataClass();
                        graphicsDataClass.Detected = "detected";
                        // WMI reports AdapterRAM in bytes, and dividing by 1048576 gives MiB. For
                        // example, 2147483648 bytes becomes 2048.
                        graphicsDataClass.AdapterRAM = (int)(wmiQueryResult.ReadLong("AdapterRAM") / 1048576L);
                        graphicsDataClass.Availability = wmiQueryResult.ReadInt("Availability");
                        graphicsDataClass.ConfigError = wmiQueryResult.ReadInt("ConfigManagerErrorCode");
                        graphicsDataClass.UserConfig = wmiQueryResult.ReadBool("ConfigManagerUserConfig");
                        horizontalResolution = wmiQueryResult.ReadInt("CurrentHorizontalResolution");
                        verticalResolution = wmiQueryResult.ReadInt("CurrentVerticalResolution");
                        // A resolution is recorded only when both sides are positive. For example,
                        // 1920 and 1080 give "1920 x 1080", while a zero leaves CurrentResolution
                        // null.
                        if (horizontalResolution > 0 && verticalResolution > 0)
                        {
                            graphicsDataClass.CurrentResolution = $"{horizontalResolution} x {verticalResolution}";
                        }
                        graphicsDataClass.CurrentRefreshRate = wmiQueryResult.ReadLong("CurrentRefreshRate");
                        graphicsDataClass.AdapterName = wmiQueryResult.ReadString("Name");
                        graphicsDataClass.DriverVersion = wmiQueryResult.ReadString("DriverVersion");
                        graphicsDataClass.AdapterStatus = wmiQueryResult.ReadString("Status");
                        graphicsDataClass.AdapterDeviceID = wmiQueryResult.ReadString("DeviceID");
                        // The same composition flag read before the loop goes on every adapter.
                        graphicsDataClass.IsAeroEnabled = isAeroEnabled;
                        graphicsDataClass.DateTime = System.DateTime.Now;
                        currentEntries.Add(graphicsDataClass);
                        GraphicsAgent.LOG.Debug("Found " + graphicsDataClass);
                    }
                    catch (Exception ex3)
                    {
                        GraphicsAgent.LOG.Warn("Could not parse Graphic device", ex3);
                        EventLogUtils.WriteEntryInEvents($"Could not parse Graphic device. Exception is: {ex3.ToString()}", EventLogEntryType.Warning, WindowsEventCodes.GraphicsCouldNotParseGraphicsDevice);
                    }
                }
            }
            catch (Exception ex4)
            {
                GraphicsAgent.LOG.WarnFormat("Error iterating on Graphics. Fetched {0} records. Exception is: {1}", currentEntries.Count, ex4.ToString());
                EventLogUtils.WriteEntryInEvents($"Error iterating on Graphics. Fetched {currentEntries.Count} records. Exception is: {ex4.ToString()}", EventLogEntryType.Warning, WindowsEventCodes.GraphicsCouldNotReadWMIResult);
            }
            // ToReturn is what the caller receives, and ToWrite is what gets persisted as the new
            // state.
            MergedLists<GraphicsDataClass> mergedLists = DataClassUtils.CombineEntries<GraphicsDataClass>(storedEntries, currentEntries);
            mergedLists.ToReturn.ForEach(delegate(GraphicsDataClass dataClass)
            {
                // Entries marked "missing" get the current time, while the others keep the time
                // already set on them.
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = System.DateTime.Now;
                }
            });
            // With no state file, nothing is persisted and the merged entries are still returned.
            if (agentStateFile != null)
            {
                if (mergedLists.ToWrite.Count > 0)
                {
                    FileVersioning.Instance.AddJsonSerializable(agentStateFile, (object)mergedLists.ToWrite.ConvertAll((GraphicsDataClass item) => (DataClass)item));
                }
                else
                {
                    // When nothing is left to store, the state file is removed rather than written
                    // empty.
                    agentStateFile.Delete();
                }
            }
            return mergedLists.ToReturn.ConvertAll((GraphicsDataClass obj) => (DataClass)obj);
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, which GetNewDataClasses
        /// catches, and returns the out value as the bool result.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        protected virtual bool GetAeroInfo()
        {
            // The && short-circuits, so dwmapi.dll is called only when the OS major version is 6
            // or higher.
            return Environment.OSVersion.Version.Major >= 6 && DwmIsCompositionEnabled();
        }

        /// <summary>
        /// Virtual so a subclass can supply a different query result.
        /// </summary>
        public virtual AgentDataQuery GetWmiQueryResult()
        {
            return new AgentDataQuery("SELECT * FROM Win32_VideoController");
        }
    }
}
