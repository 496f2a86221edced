/*
 * Collects the Windows services reported by a WMI query over Win32_Service and hands each
 * resulting record to a collector. CollectNewDataClasses drives the work: GetNewDataClasses loads
 * the records stored in the agent state file, turns each query row into a
 * WindowsServicesDataClass, merges old and new through DataClassUtils.CombineEntries, and then
 * either writes the merged ToWrite list back through FileVersioning or deletes the state file. The
 * state file is the only state kept between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.WindowsServices;
using log4net;

namespace IXVEVO.ActiveHealth.Agents.WindowsServices
{
    public class WindowsServicesAgent : Agent
    {
        static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsServicesAgent));

        #region implemented abstract members of Agent

        public override string Name
        {
            get
            {
                return "WindowsServices";
            }
        }

        public override System.Type DataClassType
        {
            get
            {
                return typeof(WindowsServicesDataClass);
            }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return WindowsEventCodes.WindowsServices;
            }
        }

        List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            // When deserialization yields null, an empty list stands in so the merge below still
            // has a baseline.
            List<WindowsServicesDataClass> storedEntries = (List<WindowsServicesDataClass>)DataClassUtils.DeserializeArrayFromJson<WindowsServicesDataClass>(agentStateFile);
            if (storedEntries == null)
            {
                storedEntries = new List<WindowsServicesDataClass>();
            }

            AgentDataQuery queryResults;
            try
            {
                // If the query cannot even be created, an Error event is written and an empty list
                // is returned before the merge, so the state file is left untouched on this run.
                queryResults = GetWmiQueryResult();
            }
            catch (Exception ex)
            {
                string errorMessage = "Error while fetching values from WMI: " + ex.Message;
                LOG.Error(errorMessage, ex);
                EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Error, WindowsEventCodes.WindowsServicesError);
                return new List<DataClass>();
            }

            WindowsServicesDataClass tempEntry;

            List<WindowsServicesDataClass> get = new List<WindowsServicesDataClass>();
            try
            {
                // The outer try guards MoveNext: if iteration itself throws, the loop stops but
                // the records parsed so far are kept and still merged, as the warning's get.Count
                // reports.
                while (queryResults.MoveNext())
                {
                    // The inner try isolates one row: if any Read call throws, only that service
                    // is skipped with a Warning event and iteration continues.
                    try
                    {
                        tempEntry = new WindowsServicesDataClass();

                        {
                            // Every row read in this run is marked "detected", as opposed to the
                            // "missing" value tested after the merge.
                            tempEntry.Detected = "detected";

                            //WMI Object properties
                            tempEntry.Name = queryResults.ReadString("Name");
                            tempEntry.Description = queryResults.ReadString("Description");
                            // The WMI property is named AcceptStop while the record field is
                            // AcceptsStop; the string here must match the WMI name.
                            tempEntry.AcceptsStop = queryResults.ReadBool("AcceptStop");
                            tempEntry.DisplayName = queryResults.ReadString("DisplayName");
                            tempEntry.ErrorControl = queryResults.ReadString("ErrorControl");
                            tempEntry.ExitCode = queryResults.ReadInt("ExitCode");
                            tempEntry.ServiceType = queryResults.ReadString("ServiceType");
                            tempEntry.StartMode = queryResults.ReadString("StartMode");
                            tempEntry.State = queryResults.ReadString("State");
                            tempEntry.Status = queryResults.ReadString("Status");

                            //Dataclass Properties
                            tempEntry.DateTime = DateTime.Now;

                            get.Add(tempEntry);
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.Error("Could not parse Service", ex);
                        EventLogUtils.WriteEntryInEvents(string.Format("Could not parse Service: {0}", ex.ToString()),
                            EventLogEntryType.Warning, WindowsEventCodes.WindowsServicesError);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WarnFormat("Error iterating on WindowsServices. Fetched {0} records. Exception is: {1}", get.Count,
                    ex.ToString());
                EventLogUtils.WriteEntryInEvents(string.Format("Error iterating on WindowsServices. Fetched {0} records. Exception is: {1}", get.Count, ex.ToString()),
                    EventLogEntryType.Warning, WindowsEventCodes.WindowsServicesError);
            }

            MergedLists<WindowsServicesDataClass> merge = DataClassUtils.CombineEntries(storedEntries, get);
            // Entries the merge returns with Detected equal to "missing" (ordinal, case-sensitive
            // compare) get the current time instead of their stored timestamp.
            merge.ToReturn.ForEach(dataClass =>
            {
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = DateTime.Now;
                }
            });

            // A non-empty ToWrite list is persisted through FileVersioning; an empty one leads to
            // the state file being deleted instead.
            if (merge.ToWrite.Count > 0)
            {
                //There were changes -> Serializing the items and adding it forcefully
                FileVersioning.Instance.AddJsonSerializable(agentStateFile,
                    merge.ToWrite.ConvertAll<DataClass>(item => item as DataClass));
            }
            else
            {
                agentStateFile.Delete();
            }

            return merge.ToReturn.ConvertAll<DataClass>(obj => (DataClass)obj);
        }

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            List<DataClass> newDataClasses = GetNewDataClasses(agentStateFile);
            newDataClasses.ForEach(dataClass =>
            {
                dataClassColector.Collect(this, dataClass, true);
            });
        }

        #endregion

        /// <summary>
        /// Being virtual, a subclass can supply rows from another source; the query selects every
        /// column of every Win32_Service instance.
        /// </summary>
        public virtual AgentDataQuery GetWmiQueryResult()
        {
            string queryString = @"SELECT * FROM Win32_Service";

            return new AgentDataQuery(queryString);
        }
    }
}
