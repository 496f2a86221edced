/*
 * Wraps three row sources behind one cursor-style reader: WMI query results, Windows event log
 * records picked by an XPath filter, and an in-memory list of dictionaries. The constructor chosen
 * fixes the source. The caller advances with MoveNext and then pulls named properties through the
 * typed Read methods, which all go through the source's indexer. The plain readers map a null
 * value to a default (null, 0, false or new DateTime()) and let conversion errors escape, while
 * the Nullable readers turn both null and unparsable text into null. Only the WMI source supports
 * InvokeMethod.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Management;
using log4net;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    public class AgentDataQuery
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AgentDataQuery));

        /// <summary>
        /// The active source. A constructor sets it once and nothing replaces it, so an instance
        /// reads from exactly one kind of source.
        /// </summary>
        private IPropertyEnumerable _propertyEnumerable;

        /// <summary>
        /// Defaults the WMI namespace, so new AgentDataQuery(q) behaves like new AgentDataQuery(q,
        /// @"root\cimv2").
        /// </summary>
        public AgentDataQuery(string query)
            : this(query, @"root\cimv2")
        { }

        /// <summary>
        /// The WMI search is issued here, when the source is built through
        /// ManagementObjectSearcher.Get, before the first MoveNext.
        /// </summary>
        public AgentDataQuery(string query, string scope)
        {
            _propertyEnumerable = new ManagementProperties(query, scope);
        }

        /// <summary>
        /// levels must be an XPath boolean over System fields such as Level, because it is wrapped
        /// in parentheses and joined with "and". Events match only when created strictly after
        /// latestDate, so one created exactly at latestDate is skipped.
        /// </summary>
        public AgentDataQuery(string channel, string levels, DateTime latestDate)
        {
            // The time is written in UTC with one "Z" marker; a value of unspecified kind counts as
            // local time.
            string latestDateStr = latestDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "Z";
            const string timeTmpl = @"TimeCreated[@SystemTime > '{0}']";
            var timeStr = string.Format(timeTmpl, latestDateStr);
            // Produces a filter of the form Event/System[(levels) and TimeCreated[@SystemTime >
            // 'time']].
            var xPath = string.Format(@"Event/System[({0}) and {1}]", levels, timeStr);
            _propertyEnumerable = new WindowsEventsLog(channel, xPath);
        }

        /// <summary>
        /// Rows are read from the list in order. The list is not copied, and changing it during
        /// reading makes List's enumerator throw InvalidOperationException on the next MoveNext.
        /// </summary>
        public AgentDataQuery(List<Dictionary<string, object>> dictionaryList)
        {
            _propertyEnumerable = new NativeDictionary(dictionaryList);
        }

        /// <summary>
        /// Must return true before any Read or InvokeMethod call, because until then every source
        /// has no current row and its indexer throws NullReferenceException. After it returns
        /// false, the last row stays current.
        /// </summary>
        public bool MoveNext()
        {
            return _propertyEnumerable.MoveNext();
        }

        /// <summary>
        /// Values go through ToString and Trim, so a WMI string "  Disk 0 " comes back as "Disk 0".
        /// </summary>
        public string ReadString(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? retrievedValue.ToString().Trim() : null;
        }

        /// <summary>
        /// Parses the trimmed text with Convert, so "65536" throws OverflowException and "abc"
        /// throws FormatException; only a null value gives 0. The other plain numeric readers below
        /// follow the same route.
        /// </summary>
        public ushort ReadUshort(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToUInt16(retrievedValue.ToString().Trim()) : (ushort)0;
        }

        /// <summary>
        /// A boxed int 42 becomes "42" and parses back to 42, while fractional text such as "4.5"
        /// throws FormatException.
        /// </summary>
        public int ReadInt(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToInt32(retrievedValue.ToString().Trim()) : 0;
        }

        /// <summary>
        /// Negative text such as "-1" throws OverflowException rather than wrapping.
        /// </summary>
        public uint ReadUint(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToUInt32(retrievedValue.ToString().Trim()) : 0;
        }

        /// <summary>
        /// Covers values beyond int range, such as "500107862016" read as text.
        /// </summary>
        public long ReadLong(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToInt64(retrievedValue.ToString().Trim()) : 0L;
        }

        /// <summary>
        /// Null gives false. The text must be "True" or "False" in any case, so "1" or "yes" throws
        /// FormatException.
        /// </summary>
        public bool ReadBool(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null && Convert.ToBoolean(retrievedValue.ToString().Trim());
        }

        /// <summary>
        /// Negative text throws OverflowException; null gives 0.
        /// </summary>
        public ulong ReadUlong(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToUInt64(retrievedValue.ToString().Trim()) : 0L;
        }

        /// <summary>
        /// Parses with the current culture, so the same text can parse differently, or fail, under
        /// a culture that uses a comma as the decimal separator.
        /// </summary>
        public double ReadDouble(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToDouble(retrievedValue.ToString().Trim()) : 0F;
        }

        /// <summary>
        /// Same culture-dependent parsing as ReadDouble, at single precision.
        /// </summary>
        public float ReadFloat(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? Convert.ToSingle(retrievedValue.ToString().Trim()) : 0F;
        }

        /// <summary>
        /// Unlike the other readers, the text is not trimmed; it is parsed with the current
        /// culture, and null gives DateTime.MinValue. For event-log rows the stored DateTime is
        /// turned into text by its default ToString and parsed back, which drops the sub-second
        /// part.
        /// </summary>
        public DateTime ReadDateTime(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];

            return retrievedValue != null ? Convert.ToDateTime(retrievedValue.ToString(), CultureInfo.CurrentCulture) : new DateTime();
        }

        /// <summary>
        /// Behaves exactly like ReadString.
        /// </summary>
        public string ReadNullableString(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            return retrievedValue != null ? retrievedValue.ToString().Trim() : null;
        }

        /// <summary>
        /// Null and text that Convert.ToInt32 rejects (bad format or overflow) both yield null, so
        /// a missing value and a bad one look the same. For example, "12" gives 12 and "n/a" gives
        /// null.
        /// </summary>
        public int? ReadNullableInt(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToInt32(auxVal);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Null for a missing value or for any text other than "True" or "False" in any case.
        /// </summary>
        public bool? ReadNullableBool(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToBoolean(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Negative or too-large text gives null instead of throwing.
        /// </summary>
        public uint? ReadNullableUint(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToUInt32(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Text outside the long range, or not an integer, gives null.
        /// </summary>
        public long? ReadNullableLong(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToInt64(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Negative text gives null because it overflows ulong.
        /// </summary>
        public ulong? ReadNullableUlong(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToUInt64(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parsed with the current culture, as in ReadDouble; unparsable text gives null.
        /// </summary>
        public double? ReadNullableDouble(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToDouble(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Trimmed and parsed with the current culture; unparsable text gives null instead of
        /// throwing.
        /// </summary>
        public DateTime? ReadNullableDateTime(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return null;
            }

            string auxVal = retrievedValue.ToString().Trim();
            try
            {
                return Convert.ToDateTime(auxVal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Expects the DMTF datetime text that WMI uses (yyyymmddHHMMSS.mmmmmmsUUU).
        /// ManagementDateTimeConverter yields a local time, which is then turned into UTC. Null
        /// gives new DateTime(), while malformed text throws from the converter.
        /// </summary>
        public DateTime ReadManagementDateTime(string propertyName)
        {
            object retrievedValue = _propertyEnumerable[propertyName];
            if (retrievedValue == null)
            {
                return new DateTime();
            }

            string outValues = retrievedValue.ToString().Trim();
            var retDate = ManagementDateTimeConverter.ToDateTime(outValues);

            return retDate.ToUniversalTime();
        }

        /// <summary>
        /// Only the WMI source supports this; the event-log and dictionary sources throw
        /// NotSupportedException.
        /// </summary>
        public object InvokeMethod(string methodName, string[] argList)
        {
            return _propertyEnumerable.InvokeMethod(methodName, argList);
        }

        /// <summary>
        /// WMI source that walks the searcher's result collection and keeps the current object for
        /// property lookups.
        /// </summary>
        class ManagementProperties : IPropertyEnumerable
        {
            private ManagementBaseObject _baseObject;
            private ManagementObjectCollection.ManagementObjectEnumerator _enumerator;

            public ManagementProperties(string query, string scope)
            {
                var managementObjectSearcher = new ManagementObjectSearcher(scope, query);
                var managementObjectCollection = managementObjectSearcher.Get();

                _enumerator = managementObjectCollection.GetEnumerator();
            }

            public object this[string propertyName]
            {
                get { return _baseObject[propertyName]; }
            }

            /// <summary>
            /// Any exception while fetching the next WMI object is logged at Debug level and ends
            /// the enumeration, so a failing query looks like an empty or shorter result set.
            /// </summary>
            public bool MoveNext()
            {
                try
                {
                    bool retVal = _enumerator.MoveNext();
                    if (retVal)
                    {
                        _baseObject = _enumerator.Current;
                    }

                    return retVal;
                }
                catch (Exception e)
                {
                    LOG.Debug("Error while iterating on a WMI result set", e);
                    return false;
                }
            }

            /// <summary>
            /// Calls the method on the enumerator's current item, the same object the indexer
            /// reads, which must be a ManagementObject for the cast to succeed.
            /// </summary>
            public object InvokeMethod(string methodName, string[] argList)
            {
                return ((ManagementObject)_enumerator.Current).InvokeMethod(methodName, argList);
            }
        }

        /// <summary>
        /// In-memory source in which each dictionary is one row.
        /// </summary>
        class NativeDictionary : IPropertyEnumerable
        {
            private List<Dictionary<string, object>>.Enumerator _enumerator;

            private Dictionary<string, object> _currentDictionary;

            public NativeDictionary(List<Dictionary<string, object>> dictionaryList)
            {
                _enumerator = dictionaryList.GetEnumerator();
            }

            /// <summary>
            /// A key absent from the current dictionary throws KeyNotFoundException instead of
            /// returning null, so the readers' null defaults apply only to keys present with a null
            /// value.
            /// </summary>
            public object this[string propertyName]
            {
                get { return _currentDictionary[propertyName]; }
            }

            public bool MoveNext()
            {
                bool hasNext = _enumerator.MoveNext();
                if (hasNext)
                {
                    _currentDictionary = _enumerator.Current;
                }
                return hasNext;
            }

            public object InvokeMethod(string methodName, string[] argList)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Event-log source that reads matching records one at a time and flattens each into a
        /// dictionary with a fixed set of keys.
        /// </summary>
        class WindowsEventsLog : IPropertyEnumerable
        {
            private EventLogReader _eventLogReader;
            private Dictionary<string, Object> _currentEvent;
            private string _channel;

            public WindowsEventsLog(string channel, string xpathQuery)
            {
                var query = new EventLogQuery(channel, PathType.LogName, xpathQuery);
                _eventLogReader = new EventLogReader(query);
                _channel = channel;
            }

            /// <summary>
            /// Only the keys filled in MoveNext exist; any other name throws KeyNotFoundException.
            /// </summary>
            public object this[string propertyName]
            {
                get { return _currentEvent[propertyName]; }
            }

            /// <summary>
            /// ReadEvent returns null when no more records match, which ends the enumeration. Each
            /// record gets a fresh dictionary, so values from the previous record never carry over.
            /// </summary>
            public bool MoveNext()
            {
                EventRecord next = _eventLogReader.ReadEvent();
                if (next == null)
                {
                    return false;
                }
                else
                {
                    _currentEvent = new Dictionary<string, object>();

                    // Most fields are stored as text. A nullable member with no value becomes an
                    // empty string, which the plain numeric readers reject with FormatException.
                    _currentEvent["ProviderEventGuid"] = next.ProviderId.ToString();
                    _currentEvent["Version"] = next.Version.ToString();
                    _currentEvent["Task"] = next.Task.ToString();
                    _currentEvent["Opcode"] = next.Opcode.ToString();
                    _currentEvent["Keywords"] = next.Keywords.ToString();
                    _currentEvent["EventRecordId"] = next.RecordId.ToString();
                    _currentEvent["CorrelationActivityId"] = next.RelatedActivityId.ToString();
                    _currentEvent["ExecutionProcessId"] = next.ProcessId.ToString();
                    // Channel comes from the constructor argument, not from the record.
                    _currentEvent["Channel"] = _channel;
                    _currentEvent["Level"] = next.Level.ToString();
                    _currentEvent["ProviderName"] = next.ProviderName;
                    // Stored as a boxed int rather than as text.
                    _currentEvent["WinEventID"] = int.Parse(next.Id.ToString());
                    // Kept as a DateTime. Value throws InvalidOperationException if the record has
                    // no creation time.
                    _currentEvent["DateTime"] = next.TimeCreated.Value;

                    try
                    {
                        // If rendering the message throws, a fixed warning text is stored instead,
                        // so one record does not stop the read.
                        _currentEvent["Message"] = next.FormatDescription();
                    }
                    catch
                    {
                        _currentEvent["Message"] = "!WARNING: Unable to parse message format";
                    }
                }

                return true;
            }

            public object InvokeMethod(string methodName, string[] argList)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Contract every source implements: an indexer into the current row, MoveNext to advance,
        /// and InvokeMethod for sources that can run methods on a row.
        /// </summary>
        interface IPropertyEnumerable
        {
            object this[string propertyName] { get; }
            bool MoveNext();
            object InvokeMethod(string p, string[] argList);
        }
    }
}
