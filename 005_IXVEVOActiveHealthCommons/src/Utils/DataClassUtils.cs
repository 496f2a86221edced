/*
 * Provides JSON persistence helpers built on Newtonsoft.Json and two helpers that decide which
 * detected items need reporting. The helpers write errors to the Windows event log and log4net
 * instead of throwing them. CombineEntries merges the previous and current IDetectable lists by ID
 * into what to write and what to report. RetrieveOldSaveNewAndReturnSubtraction reads the previous
 * state file, hands new data to FileVersioning for storage, and returns only the items not seen
 * before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using Newtonsoft.Json;
using log4net;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class DataClassUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DataClassUtils));

        public const string DATA_CLASS_DETECTED = "detected";
        public const string DATA_CLASS_MISSING = "missing";

        public static void SerializeToJson(Object obj, FileInfo jsonFile)
        {
            try
            {
                String json = JsonConvert.SerializeObject(obj);
                // WriteAllText overwrites any existing file. Serialization errors are only logged,
                // so the caller cannot tell whether the write succeeded.
                File.WriteAllText(jsonFile.FullName, json);
            }
            catch (Exception exp)
            {
                String details = String.Format("Error serealizing JSON to file '{0}' for {1}:\n{2}", jsonFile.FullName, obj.GetType().FullName, exp.ToString());
                EventLogUtils.WriteEntryInEvents(details, EventLogEntryType.Warning, WindowsEventCodes.ErrorSeralizingJsonViaUtils);
                LOG.Warn(details);
            }
        }

        public static T DeserializeFromJson<T>(FileInfo jsonFile)
        {
            try
            {
                // FileInfo.Exists reflects the state when the object was created or last
                // refreshed, and this method does not call Refresh. A missing file and a failed
                // parse both return default(T).
                if (jsonFile.Exists)
                {
                    string jsonText = File.ReadAllText(jsonFile.FullName);
                    return JsonConvert.DeserializeObject<T>(jsonText);
                }
            }
            catch (Exception exp)
            {
                String details = String.Format("Error deserealizing JSON file '{0}' for {1}:\n{2}", jsonFile.FullName, typeof(T).FullName, exp.ToString());
                EventLogUtils.WriteEntryInEvents(details, EventLogEntryType.Warning, WindowsEventCodes.ErrorDeseralizingJsonViaUtils);
                LOG.Warn(details);
            }

            return default(T);
        }

        public static IEnumerable<T> DeserializeArrayFromJson<T>(FileInfo jsonFile)
        {
            // Refresh makes Exists reflect the disk now, which matters because callers may reuse
            // the same FileInfo after writing the file.
            jsonFile.Refresh();
            if (!jsonFile.Exists)
            {
                // A missing file gives an empty List<T>, while a read or parse error gives null
                // (below), so callers can tell the two apart.
                return new List<T>();
            }
            try
            {
                String jsonText = File.ReadAllText(jsonFile.FullName);
                return JsonConvert.DeserializeObject<IEnumerable<T>>(jsonText);
            }
            catch (Exception exp)
            {
                String details = String.Format("Error deserealizing JSON array file '{0}' for {1}:\n{2}", jsonFile.FullName, typeof(T).FullName, exp.ToString());
                EventLogUtils.WriteEntryInEvents(details, EventLogEntryType.Warning, WindowsEventCodes.ErrorDeseralizingJsonArrayViaUtils);
                LOG.Warn(details);
            }

            return null;
        }

        /// <summary>
        /// Every new entry is added to ToWrite. ToReturn gets entries that are new or changed, plus
        /// old entries that were "detected" but are now absent, relabelled "missing". This method
        /// modifies both the oldEntries list and those old objects. For example, old {A detected, B
        /// detected} and new {A unchanged, C} give ToWrite {A, C} and ToReturn {C, B marked
        /// missing}.
        /// </summary>
        public static MergedLists<T> CombineEntries<T>(List<T> oldEntries, List<T> newEntries)
            where T : IDetectable
        {
            if (oldEntries == null || newEntries == null)
            {
                throw new Exception("None of the lists can be null");
            }

            var result = new MergedLists<T>();

            foreach (T newEntry in newEntries)
            {
                // Find returns only the first old entry with a matching ID, so duplicate old IDs
                // are matched one per new entry.
                T oldEntry = oldEntries.Find(e => newEntry.ID == e.ID);
                if (oldEntry == null)
                {
                    result.ToReturn.Add(newEntry);
                    result.ToWrite.Add(newEntry);
                }
                else
                {
                    // This uses T's Equals. Without an override, Equals is reference equality, so
                    // a deserialized old entry never equals a newly built one and is always
                    // reported as changed.
                    if (newEntry.Equals(oldEntry))
                    {
                        result.ToWrite.Add(newEntry);
                    }
                    else
                    {
                        result.ToWrite.Add(newEntry);
                        result.ToReturn.Add(newEntry);
                    }
                    // Removing each matched entry leaves oldEntries holding only the items absent
                    // from the new scan, which the next loop relies on.
                    oldEntries.Remove(oldEntry);
                }
            }

            foreach (T oldEntry in oldEntries)
            {
                // Entries already marked "missing" are not reported again. The comparison is an
                // exact, case-sensitive string match.
                if (oldEntry.Detected == DATA_CLASS_DETECTED)
                {
                    oldEntry.Detected = DATA_CLASS_MISSING;
                    result.ToReturn.Add(oldEntry);
                }
            }

            return result;
        }

        public static List<T> RetrieveOldSaveNewAndReturnSubtraction<T>(FileInfo stateFile, List<T> newData)
        {
            // Newtonsoft deserializes IEnumerable<T> as a List<T>, and the missing-file branch
            // returns a List<T>, so this cast depends on those two return types.
            List<T> oldData = (List<T>)DeserializeArrayFromJson<T>(stateFile);
            if (oldData == null)
            {
                oldData = new List<T>();
            }

            // serialize all data
            if (newData.Count > 0)
            {
                // An empty newData writes nothing, so the previous state file stays as it was.
                FileVersioning.Instance.AddJsonSerializable(stateFile, newData);
            }

            // substract new from the old and return the result
            if (oldData.Count > 0)
            {
                // Except uses T's default equality and also removes duplicates. The else branch
                // returns newData unchanged, duplicates included.
                return newData.Except(oldData).ToList();
            }
            else
            {
                return newData;
            }
        }
    }
}
