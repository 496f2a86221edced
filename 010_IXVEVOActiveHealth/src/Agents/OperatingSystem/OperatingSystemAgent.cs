using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.OperatingSystem;

namespace IXVEVO.ActiveHealth.Agents.OperatingSystem {
    /// <summary>
    ///     This agents fetches info about the currently running operating system. This data is from Windows'
    ///     Win32_OperatingSystem WMI-class. In addition to the WMI-data it also checks the installed .NET-versions
    /// </summary>
    /// <remarks>
    ///     <PRE>
    /// 2    manufacturer            string
    /// 3    name                    string
    /// 4    version                 string
    /// 5    locale                  int
    /// 6    timeZone                int
    /// 7    bootDevice              string
    /// 8    lastBootUpTime          DateTime
    /// 9    latestDotNetVersion     string </PRE></remarks>
    public class OperatingSystemAgent : Agent {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(OperatingSystemAgent));
        public override string Name {
            get { return "OperatingSystem"; }
        }

        public override Type DataClassType {
            get { return typeof(OperatingSystemDataClass); }
        }

        /// <summary>
        ///     The windows-wmi-query Win32_OperatingSystem is used here.
        ///     See https://msdn.microsoft.com/en-us/library/aa394239%28v=vs.85%29.aspx for details
        /// </summary>
        /// <param name="agentStateFile">
        ///     A file where this agent has stored the data class it recently created during it's last
        ///     continuous data collection run.
        /// </param>
        /// <param name="dataClassColector">passed in by ActiveHealth's framework</param>
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector) {
            // A null previous snapshot counts as a change further down, so a run with no stored
            // state always saves and reports.
            OperatingSystemDataClass oldOperatingSystemDataClass =
                DataClassUtils.DeserializeFromJson<OperatingSystemDataClass>(agentStateFile);

            AgentDataQuery osWmiQuery;
            try {
                osWmiQuery = GetWmiQueryResult();
            } catch (Exception e) {
                string msg = "Error while fetching values from WMI: " + e.Message;
                LOG.Warn(msg, e);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.WmiQueryFailed);
                // Returns without touching the state file, so the next run still compares against
                // the last saved snapshot.
                return;
            }

            // Only the first result row is read.
            osWmiQuery.MoveNext();

            // Locale arrives as a hex string, so "0409" parses to 1033 and not 409.
            OperatingSystemDataClass cur = new OperatingSystemDataClass {
                Manufacturer = osWmiQuery.ReadString("Manufacturer"),
                Name = osWmiQuery.ReadString("Caption"),
                Version = osWmiQuery.ReadString("Version"),
                Locale = int.Parse(osWmiQuery.ReadString("Locale"), NumberStyles.HexNumber),
                TimeZone = osWmiQuery.ReadInt("CurrentTimeZone"),
                BootDevice = osWmiQuery.ReadString("BootDevice"),
                LastBootUpTime = osWmiQuery.ReadManagementDateTime("LastBootUpTime"),
                LatestDotNetVersion = DotNetUtils.LatestVersion,
                DateTime = DateTime.Now // meta field. override anything that might have read into this field during deserialization
            };
            // Equals ignores DateTime, so a new timestamp alone never triggers a save or report.
            if (oldOperatingSystemDataClass == null || !cur.Equals(oldOperatingSystemDataClass)) {
                // ok, something is new
                FileVersioning.Instance.AddJsonSerializable(agentStateFile, cur); // cur will be the new oldOperatingSystemDataClass for next execution
                dataClassColector.Collect(this, cur, true);
            }
        }

        /// <summary>
        ///     Fetches WMI-Data from "Win32_OperatingSystem"
        /// </summary>
        /// <returns>query result</returns>
        protected virtual AgentDataQuery GetWmiQueryResult() {
            // Overriding this replaces the only WMI access used by CollectNewDataClasses.
            return new AgentDataQuery("SELECT * FROM Win32_OperatingSystem");
        }

        public override WindowsEventCodes DefaultErrorCode {
            get { return WindowsEventCodes.DefaultOperatingSystemError; }
        }
    }
}
