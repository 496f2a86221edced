/*
 * Reads new Windows event log records into data classes, channel by channel, and resumes where the
 * previous run stopped. The channel list comes from the ChannelConfiguration property as
 * '|'-separated entries, each giving a channel, its levels and its lookback days. Each channel
 * that exists is queried through AgentDataQuery for records at the configured levels newer than
 * its last stored timestamp. Each new record becomes a WindowsEventsDataClass handed to the
 * collector, and the newest timestamp seen is appended to the state file as a channel#timestamp
 * line, which the next run reads back by scanning from the end.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.WindowsEvents;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVEVO.ActiveHealth.Agents.WindowsEvents
{
    public class WindowsEventsAgent : Agent
    {
        public override string Name { get { return "WindowsEvents"; } }
        public override Type DataClassType { get { return typeof(WindowsEventsDataClass); } }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.WindowsEventsAgentDefaultError; }
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsEventsAgent));

        private const char STATE_FILE_SEPARATOR = '#';
        /// <summary>
        /// Groups are 1 for the channel, 2 for the comma-separated levels, 3 for only the last
        /// repeated ',n' level, and 4 for the lookback days; 'Setup;2,3;7' yields channel Setup,
        /// levels 2 and 3, and 7 days. The pattern is not anchored, so Match finds the first
        /// matching substring of a line.
        /// </summary>
        private const string CONFIG_FILE_LINE_REGEX = @"(.+?);(\d+?(,\d+?)*);(\d+)";
        private const char CONFIG_FILE_LEVEL_SEPARATOR = ',';

        /// <summary>
        /// With '#' and a round-trip ("o") timestamp this produces lines such as 'System#&lt;ISO
        /// 8601 timestamp&gt;'.
        /// </summary>
        private const string LINE_FORMAT = "{0}{1}{2}"; // <channel>seperator<date>

        public override void CollectNewDataClasses(FileInfo stateFile, IDataClassCollector collector)
        {
            CpsConfigFile cpsConfigFile = GetConfigFile();

            // Must run before any ReadLastDate call, which opens the file with File.ReadAllLines.
            SetUpFileInfo(stateFile); // if state file doesn't exist, create it...

            // Read configuration, and list all event channels to read
            List<ChannelConfiguration> configChannels;
            // Any exception while reading or parsing the property, including an int.Parse overflow
            // on a level or lookback value, ends the whole run before any channel is collected.
            try
            {
                configChannels = ReadChannelConfiguration(cpsConfigFile.ReadStringProperty("ChannelConfiguration"));
            }
            catch (Exception e)
            {
                LOG.Error("Channel Configuration file is not valid", e);
                EventLogUtils.WriteEntryInEvents(string.Format("Channel Configuration file is not valid {0}", e.ToString()),
                    EventLogEntryType.Error, WindowsEventCodes.BadFormatWindowsEventsChannelConfiguration);
                return;
            }

            // Only EventLogNotFoundException and UnauthorizedAccessException are caught per
            // channel; any other exception, such as a failure reading the state file, leaves this
            // loop and skips the remaining channels.
            foreach (ChannelConfiguration config in configChannels)
            {
                // A missing channel is reported as a warning and skipped, so one bad entry does
                // not stop the others.
                if (!CheckIfChannelExists(config.Channel))
                {
                    LOG.WarnFormat("Channel '{0}' does not exist, ignoring.", config.Channel);
                    EventLogUtils.WriteEntryInEvents(string.Format("Channel '{0}' does not exist, ignoring.", config.Channel),
                        EventLogEntryType.Warning, WindowsEventCodes.ChannelDoesNotExist);
                    continue;
                }

                CollectChannelDataClasses(collector, stateFile, config);
            }

            return;
        }

        private List<ChannelConfiguration> ReadChannelConfiguration(string config)
        {
            List<ChannelConfiguration> configChannels = new List<ChannelConfiguration>();

            // A missing or empty property gives an empty list, so the run collects nothing and
            // raises no error.
            if (config == null || config == "")
            {
                return configChannels;
            }

            // Entries that don't match the pattern are dropped silently, with no log entry.
            string[] configLines = config.Split('|');
            foreach (var configLine in configLines)
            {
                var regex = new Regex(CONFIG_FILE_LINE_REGEX);
                var matches = regex.Match(configLine);
                if (matches.Success)
                {
                    // Groups.Count is 5 for this pattern (the whole match plus four groups), so
                    // this index picks group 4, the lookback days, not group 3.
                    var levelsIndex = matches.Groups.Count - 1;
                    configChannels.Add(new ChannelConfiguration
                    {
                        Channel = matches.Groups[1].Value,
                        LookbackDays = int.Parse(matches.Groups[levelsIndex].Value), // grab last group
                        Levels = matches.Groups[2].Value.Split(CONFIG_FILE_LEVEL_SEPARATOR).ToList().
                                  ConvertAll(str => int.Parse(str))
                    });
                }
            }
            return configChannels;
        }

        private void CollectChannelDataClasses(IDataClassCollector collector, FileInfo bufferFile,
                                               ChannelConfiguration config)
        {
            DateTime? latestDate = ReadLastDate(bufferFile, config.Channel);
            // Without a usable stored timestamp (first run, unknown channel or unparsable value),
            // the window starts LookbackDays before now in local time; 7 gives the last week.
            if (!latestDate.HasValue)
            {
                latestDate = DateTime.Now.AddDays(config.LookbackDays * -1);
            }

            DateTime? newLatestDate = CollectFromWindowsEventFile(collector, config.Channel, latestDate.Value, config.Levels);

            // Nothing is written when no newer record was found, so the timestamp stored earlier
            // for this channel stays in effect.
            if (newLatestDate != null)
            {
                string dataLine = string.Format(LINE_FORMAT, config.Channel, STATE_FILE_SEPARATOR, newLatestDate.Value.ToString("o"));
                FileVersioning.Instance.AppendString(bufferFile, dataLine);
            }
        }

        private void SetUpFileInfo(FileInfo file)
        {
            if (!Directory.Exists(file.DirectoryName)) Directory.CreateDirectory(file.DirectoryName);
            // Create() returns an open stream; closing it at once releases the handle so later
            // reads and appends can open the file.
            if (!file.Exists) file.Create().Close();
        }

        private DateTime? ReadLastDate(FileInfo file, string eventType)
        {
            // Stays null when no line carries this channel's key.
            string value = null; // wasn't read date

            string[] lines = File.ReadAllLines(file.FullName);
            foreach (string line in lines.Reverse())
            {
                // Only the part between the first and second '#' is used as the value; any text
                // after a second '#' is ignored.
                var linePart = line.Split(STATE_FILE_SEPARATOR);
                var key = linePart[0];
                // Keys are trimmed and compared case-sensitively. The last matching line is used.
                if (key.Trim().Equals(eventType))
                {
                    value = linePart[1];
                    break;
                }
            }

            DateTime? lastDate;
            if (value == null)
            {
                lastDate = null;
            }
            else
            {
                // A malformed timestamp is treated like a missing one, so the channel falls back
                // to the lookback window instead of failing.
                try
                {
                    lastDate = DateTime.Parse(value);
                }
                catch (Exception)
                {
                    lastDate = null;
                }
            }
            return lastDate;
        }

        /// <summary>
        /// A single level [4] gives "Level = 4"; the result is passed to GetDataQuery as the level
        /// filter.
        /// </summary>
        private string AssembleXPathLevelStatement(List<int> levels)
        {
            var levelStrings = levels.ConvertAll(level => level.ToString());
            //   Query XPath statement for level filtering: "Level = 2 or Level = 3"
            return string.Format("Level = {0}", string.Join(" or Level = ", levelStrings.ToArray()));
        }

        private DateTime? CollectFromWindowsEventFile(IDataClassCollector collector, string channel,
                                                      DateTime latestDate, List<int> levels)
        {
            DateTime? newLatestDate = null;

            // The query also receives latestDate, yet the loop below still checks each record's
            // date itself.
            var dataQuery = GetDataQuery(channel, AssembleXPathLevelStatement(levels), latestDate);
            try
            {
                while (dataQuery.MoveNext())
                {
                    var date = dataQuery.ReadDateTime("DateTime");
                    // Only strictly later records pass, so the record whose timestamp was stored
                    // last run is not collected again; other records sharing that exact timestamp
                    // are skipped too.
                    if (latestDate.CompareTo(date) < 0) // is greater...
                    {
                        // Keeps the maximum date, so the stored timestamp does not depend on the
                        // order in which records arrive.
                        if (newLatestDate == null || date > newLatestDate)
                        {
                            newLatestDate = date;
                        }

                        // Channel is taken from the configuration entry; every other field is read
                        // from the current query record.
                        var dataClass = new WindowsEventsDataClass
                        {
                            ProviderEventGuid = dataQuery.ReadString("ProviderEventGuid"),
                            Version = dataQuery.ReadNullableInt("Version"),
                            Task = dataQuery.ReadInt("Task"),
                            Opcode = dataQuery.ReadNullableInt("Opcode"),
                            Keywords = dataQuery.ReadString("Keywords"),
                            EventRecordId = dataQuery.ReadLong("EventRecordId"),
                            CorrelationActivityId = dataQuery.ReadString("CorrelationActivityId"),
                            ExecutionProcessId = dataQuery.ReadNullableInt("ExecutionProcessId"),
                            Channel = channel,
                            Level = dataQuery.ReadNullableInt("Level"),
                            ProviderName = dataQuery.ReadString("ProviderName"),
                            WinEventID = dataQuery.ReadNullableInt("WinEventID"),
                            Message = dataQuery.ReadString("Message"),
                            DateTime = date
                        };

                        collector.Collect(this, dataClass, true);
                    }
                }
            } 
            catch (EventLogNotFoundException e)
            {
                // For both caught errors the newest date gathered before the failure is still
                // returned, so records already collected get their timestamp stored.
                LOG.WarnFormat("Error while reading the event logs for channel '{0}': {1}", channel, e);
                EventLogUtils.WriteEntryInEvents(string.Format("Error while reading the event logs for channel '{0}': {1}", channel, e.ToString()), 
                    EventLogEntryType.Warning, WindowsEventCodes.EventLogNotFound);
            }
            catch (UnauthorizedAccessException e)
            {
                LOG.WarnFormat("Unauthorized operation when reading a log file for channel '{0}': {1}", channel, e);
                EventLogUtils.WriteEntryInEvents(string.Format("Unauthorized operation when reading a log file for channel '{0}': {1}", channel, e.ToString()),
                    EventLogEntryType.Warning, WindowsEventCodes.UnautorizedLogFileReading);
            }

            return newLatestDate;
        }

        /// <summary>
        /// These virtual members let a subclass replace the channel lookup, the query creation and
        /// the config loading.
        /// </summary>
        protected virtual bool CheckIfChannelExists(string channelName)
        {
            return EventLog.Exists(channelName);
        }

        protected virtual AgentDataQuery GetDataQuery(string channel, string levels, DateTime latestDate)
        {
            LOG.DebugFormat("Reading channel {0} since {1}, with levels {2}", channel, latestDate, levels);
            return new AgentDataQuery(channel, levels, latestDate);
        }

        protected virtual CpsConfigFile GetConfigFile()
        {
            return new CpsConfigFile(new BaseCloudProperties(), true);
        }

        #region Nested Classes
        /// <summary>
        /// Parsed form of one '|'-separated configuration entry.
        /// </summary>
        private class ChannelConfiguration
        {
            public string Channel { get; set; }
            public List<int> Levels { get; set; }
            public int LookbackDays { get; set; }

            /// <summary>
            /// Equality looks only at Channel, compared ordinally; Levels and LookbackDays are
            /// ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType()) return false;

                var aux = (ChannelConfiguration)obj;
                if (Channel != aux.Channel) return false;

                return true;
            }

            public override int GetHashCode()
            {
                int hash = 13;
                hash = (hash * 7) + Channel.GetHashCode();
                hash = (hash * 7) + Levels.GetHashCode();
                hash = (hash * 7) + LookbackDays.GetHashCode();
                return hash;
            }
        }
        #endregion
    }
}
