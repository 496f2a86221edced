/*
 * Collects Windows event log entries for each configured channel and passes each one to the
 * collector as a WindowsEventsDataClass. CollectNewDataClasses parses a '|'-separated channel
 * configuration and skips channels that do not exist. For each remaining channel it reads the last
 * processed timestamp from the shared state file, queries newer events filtered by level, and
 * appends the newest timestamp seen back to that file. A channel with no usable state line starts
 * from now minus its lookback days. The state file is created before any channel is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.WindowsEvents;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using log4net;


namespace IXVEVO.ActiveHealth.Agents.WindowsEvents
{
    /// <summary>
    /// This agent reads the Windows Event log. 
    /// It reads each entry with a timestamp greater than the one 
    /// stored in the buffer file for that environment.
    /// If the buffer file doesn't exist, or you want to reset the state, 
    /// delete it and the Agent will read the entries of the configured lookback period.
    /// 
    /// </summary>
    public class WindowsEventsAgent : Agent
    {
        /// <summary>
        /// The char to use in order to separate state entries in the state file.
        /// </summary>
        private const char STATE_FILE_SEPARATOR = '#';

        /// <summary>
        /// Matches channel;levels;days, where levels is one or more comma-separated integers. Group
        /// 1 is the channel, group 2 the whole level list, group 3 only the last ',n' repetition
        /// and group 4 the lookback days. The pattern is not anchored, so the first match inside a
        /// line is used.
        /// </summary>
        private const string CONFIG_FILE_LINE_REGEX = @"(.+?);(\d+?(,\d+?)*);(\d+)";

        private const char CONFIG_FILE_LEVEL_SEPARATOR = ',';

        /// <summary>
        /// Builds a state line from channel, separator and timestamp, for example 'System' + '#' +
        /// the round-trip date text.
        /// </summary>
        private const string LINE_FORMAT = "{0}{1}{2}";

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsEventsAgent));

        /// <summary>
        /// Logs streams to be read and levels of log entry (to filter by severity.
        /// </summary>
        private class ChannelConfiguration
        {
            public string Channel { get; set; }

            public List<int> Levels { get; set; }

            public int LookbackDays { get; set; }

            /// <summary>
            /// Two configurations are equal when their channel names match, whatever their levels
            /// or lookback; GetHashCode also uses only Channel, so equal instances hash alike.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                ChannelConfiguration config = (ChannelConfiguration)obj;
                if (Channel != config.Channel)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                int hash = 13;
                hash = (hash * 7) + Channel.GetHashCode();
                return hash;
            }
        }

        /// <see cref="Name"/>
        public override string Name
        {
            get { return "WindowsEvents"; }
        }
        
        /// <see cref="DataClassType"/>
        public override Type DataClassType
        {
            get { return typeof(WindowsEventsDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return WindowsEventCodes.WindowsEventAgentError;
            }
        }

        /// <summary>
        /// The state file is created first because ReadLastDate reads it with File.ReadAllLines,
        /// which throws on a missing file. Any failure to read or parse the configuration is logged
        /// and written to the event log, and the run then ends with nothing collected.
        /// </summary>
        public override void CollectNewDataClasses(FileInfo stateFile, IDataClassCollector collector)
        {
            CpsConfigFile cpsFile = GetConfigFile();

            SetUpFileInfo(stateFile);
            List<ChannelConfiguration> channels;

            try
            {
                channels = ReadChannelConfiguration(cpsFile.ReadStringProperty("ChannelConfiguration"));
            }
            catch (Exception ex)
            {
                LOG.Error("Channel Configuration file is not valid", ex);
                EventLogUtils.WriteEntryInEvents("Channel Configuration file is not valid " + ex, EventLogEntryType.Error, WindowsEventCodes.ChannelConfigurationFileNotValidWarning);
                return;
            }

            foreach (ChannelConfiguration chan in channels)
            {
                // A missing channel only produces a warning; the remaining channels are still
                // processed.
                if (!CheckIfChannelExists(chan.Channel))
                {
                    LOG.WarnFormat("Channel '{0}' does not exist, ignoring.", chan.Channel);
                    EventLogUtils.WriteEntryInEvents(string.Format("Channel '{0}' does not exist, ignoring.", chan.Channel), EventLogEntryType.Warning, WindowsEventCodes.WindowsEventChannelDoesNotExistWarning);
                    continue;
                }

                CollectChannelDataClasses(collector, stateFile, chan);
            }
        }

        /// <summary>
        /// Returns an empty list for null or empty input; entries that do not match the pattern are
        /// dropped without any message.
        /// </summary>
        private List<ChannelConfiguration> ReadChannelConfiguration(string config)
        {
            List<ChannelConfiguration> channels = new List<ChannelConfiguration>();

            if (config == null || config == "")
            {
                return channels;
            }

            string[] lines = config.Split('|');
            foreach (string line in lines)
            {
                Regex regex = new Regex(CONFIG_FILE_LINE_REGEX);
                Match match = regex.Match(line);

                if (match.Success)
                {
                    // Groups.Count is 5 (group 0 plus four captures), so this holds index 4, the
                    // lookback-days group, not a day count. Example: 'System;1,2,3;7' gives
                    // Channel 'System', Levels [1,2,3] and LookbackDays 7.
                    int days = match.Groups.Count - 1;
                    channels.Add(new ChannelConfiguration()
                    {
                        Channel = match.Groups[1].Value,
                        LookbackDays = int.Parse(match.Groups[days].Value),
                        Levels = match.Groups[2].Value.Split(CONFIG_FILE_LEVEL_SEPARATOR).ToList<string>().ConvertAll<int>(str => { return int.Parse(str); }),
                    });
                }
            }

            return channels;

        }

        private void CollectChannelDataClasses(IDataClassCollector collector, FileInfo bufferFile, ChannelConfiguration config)
        {
            // Starts from the stored timestamp or, when none is found, from the current local time
            // minus LookbackDays; with 7, a first run reads the past week.
            DateTime? lastCheckDate = ReadLastDate(bufferFile, config.Channel);
            if (lastCheckDate == null)
            {
                lastCheckDate = DateTime.Now.AddDays(config.LookbackDays * -1);//Instance time of the first time
            }

            DateTime? lastReadDate = CollectFromWindowsEventFile(collector, config.Channel, (DateTime)lastCheckDate, config.Levels);
            // Nothing is appended when no newer event was collected, so the stored state stays as
            // it was. The 'o' format round-trips the date, including its kind, for DateTime.Parse
            // in ReadLastDate.
            if (lastReadDate != null)
            {
                string line = string.Format(LINE_FORMAT, config.Channel, STATE_FILE_SEPARATOR, ((DateTime)lastReadDate).ToString("o"));
                FileVersioning.Instance.AppendString(bufferFile, line);
            }
        }

        private void SetUpFileInfo(FileInfo file)
        {
            if (!Directory.Exists(file.DirectoryName))
            {
                Directory.CreateDirectory(file.DirectoryName);
            }

            if (!file.Exists)
            {
                file.Create().Close();
            }
        }

        /// <summary>
        /// Returns the timestamp from the first line whose part before '#' equals eventType after
        /// trimming, compared case-sensitively. Returns null when no line matches or the text after
        /// '#' does not parse, which makes the caller fall back to the lookback period.
        /// </summary>
        private DateTime? ReadLastDate(FileInfo file, string eventType)
        {
            string lastDate = null;
            string[] lines = System.IO.File.ReadAllLines(file.FullName);
            foreach (string line in lines)
            {
                string[] lineArr = line.Split(STATE_FILE_SEPARATOR);
                string lineEventType = lineArr[0];
                if (lineEventType.Trim().Equals(eventType))
                {
                    lastDate = lineArr[1];
                    break;
                }
            }

            if (lastDate == null)
            {
                return null;
            }
            try
            {
                return DateTime.Parse(lastDate);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the level filter for the query; for example [2, 3] becomes 'Level = 2 or Level =
        /// 3'.
        /// </summary>
        private string AssembleXPathLevelStatement(List<int> levels)
        {
            List<string> levelDecoratedWithString = levels.ConvertAll<String>(level => { return level.ToString(); });//Need a conversion to string to be able to use it with string.Join
            return string.Format("Level = {0}", string.Join(" or Level = ", levelDecoratedWithString.ToArray()));
        }

        /// <summary>
        /// Returns the latest event time among the collected entries, or null if none were
        /// collected.
        /// </summary>
        private DateTime? CollectFromWindowsEventFile(IDataClassCollector collector, String channel, DateTime latestDate, List<int> levels)
        {
            DateTime? lastReadDate = null;
            AgentDataQuery rdr = GetDataQuery(channel, AssembleXPathLevelStatement(levels), latestDate);

            // A missing log or denied access ends reading for this channel with a warning.
            // lastReadDate still holds the newest event collected before the failure, so the
            // stored state moves past those events. Other exceptions reach the caller.
            try
            {
                while (rdr.MoveNext())
                {
                    DateTime eventDate = rdr.ReadDateTime("DateTime");

                    // Skips events at or before the start time, so the event whose timestamp was
                    // stored on the last run is not collected again.
                    if (latestDate.CompareTo(eventDate) >= 0)
                    {
                        continue;
                    }

                    if (lastReadDate == null || eventDate > lastReadDate)
                    {
                        lastReadDate = (DateTime?)eventDate;
                    }

                    WindowsEventsDataClass eventLogEntry = new WindowsEventsDataClass();
                    eventLogEntry.ProviderEventGuid = rdr.ReadString("ProviderEventGuid");
                    eventLogEntry.Version = rdr.ReadString("Version");
                    eventLogEntry.Task = rdr.ReadString("Task");
                    eventLogEntry.Opcode = rdr.ReadString("Opcode");
                    eventLogEntry.Keywords = rdr.ReadString("Keywords");
                    eventLogEntry.EventRecordId = rdr.ReadString("EventRecordId");
                    eventLogEntry.CorrelationActivityId = rdr.ReadString("CorrelationActivityId");
                    eventLogEntry.ExecutionProcessId = rdr.ReadString("ExecutionProcessId");
                    eventLogEntry.Channel = channel;
                    eventLogEntry.Level = rdr.ReadString("Level");
                    eventLogEntry.ProviderName = rdr.ReadString("ProviderName");
                    eventLogEntry.WinEventID = rdr.ReadInt("WinEventID");
                    eventLogEntry.DateTime = eventDate;

                    collector.Collect(this, eventLogEntry, true);
                }
            }
            catch (EventLogNotFoundException elnfe)
            {
                LOG.WarnFormat("Error while reading the event logs for channel '{0}': {1}", channel, elnfe);
                EventLogUtils.WriteEntryInEvents(string.Format("Error while reading the event logs for channel '{0}': {1}", channel, elnfe), EventLogEntryType.Warning, WindowsEventCodes.WindowsEventLogNotFoundWarning);
            }
            catch (UnauthorizedAccessException uae)
            {
                LOG.WarnFormat("Unauthorized operation when reading a log file for channel '{0}': {1}", channel, uae);
                EventLogUtils.WriteEntryInEvents(string.Format("Unauthorized operation when reading a log file for channel '{0}': {1}", channel, uae), EventLogEntryType.Warning, WindowsEventCodes.UnauthorizedAcessWarning);
            }
            return lastReadDate;
        }

        /// <summary>
        /// Subclasses can override this to replace the existence check; by default EventLog.Exists
        /// looks up the named log on the local machine.
        /// </summary>
        protected virtual bool CheckIfChannelExists(string channelName)
        {
            return EventLog.Exists(channelName);
        }

        /// <summary>
        /// Subclasses can override this; it builds the level-filtered query over the channel's
        /// events since latestDate.
        /// </summary>
        protected virtual AgentDataQuery GetDataQuery(string channel, String levels, DateTime latestDate)
        {
            LOG.DebugFormat("Reading channel {0} since {1}, with levels {2}", channel, latestDate, levels);
            return new AgentDataQuery(channel, levels, latestDate);
        }

        /// <summary>
        /// Subclasses can override this; it supplies the configuration that holds the
        /// 'ChannelConfiguration' property.
        /// </summary>
        protected virtual CpsConfigFile GetConfigFile()
        {
            return new CpsConfigFile(new BaseCloudProperties());
        }
    }
}
