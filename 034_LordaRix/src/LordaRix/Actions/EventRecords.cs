using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LordaRix.Actions
{
    /// <summary>
    /// Reads the results of the hardware checks: the CEEment events of the event log (disks) and
    /// the battery check's BCROut.xml. Each result is a set of named values.
    /// </summary>
    static class EventRecords
    {
        public static IEnumerable<EventRecord> GetEventRecords(string logName, string query)
        {
            List<EventRecord> records = new List<EventRecord>();
            using (EventLogReader reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, query)))
            {
                for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>The event's data items by name, e.g. d5, z0, z31.</summary>
        public static Dictionary<string, string> GetCEEmentAttributes(EventRecord record)
        {
            return XElement.Parse(record.ToXml()).Descendants().Where(data => data.Name.LocalName == "Data" && data.Attribute("Name") != null)
                .ToDictionary(data => (string)data.Attribute("Name"), data => data.Value);
        }

        /// <summary>One set per battery: the attributes and child elements of each element that names a FailureID.</summary>
        public static IList<Dictionary<string, string>> GetBCROutAttributes(string bcrOutPath)
        {
            if (!File.Exists(bcrOutPath))
            {
                return new List<Dictionary<string, string>>();
            }
            return XDocument.Load(bcrOutPath).Descendants()
                .Where(battery => battery.Attribute("FailureID") != null || battery.Element("FailureID") != null)
                .Select(battery => battery.Attributes().Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value))
                    .Concat(battery.Elements().Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value)))
                    .GroupBy(pair => pair.Key).ToDictionary(group => group.Key, group => group.First().Value))
                .ToList();
        }

        /// <summary>
        /// A failed result of the first battery or disk, for the SimulateEvent setting, which lets
        /// the event path be tried on a machine without failing hardware.
        /// </summary>
        public static IList<Dictionary<string, string>> GetSimulateCEEmentAttributes(bool battery)
        {
            Dictionary<string, string> result = battery
                ? new Dictionary<string, string> { { "instance", "0" }, { "FailureID", "SIMULATED" }, { "ResultCode", "1h" }, { "SerialNumber", "SIMULATED" } }
                : new Dictionary<string, string> { { "d5", "0" }, { "z0", "1" }, { "z31", "0" }, { "z32", "SIMULATED" }, { "z38", "1" }, { "e0", "0" } };
            return new List<Dictionary<string, string>> { result };
        }
    }
}
