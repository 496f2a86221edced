/*
 * Builds a snapshot of the machine's hardware identity from WMI and the registry, and reports it
 * only when it differs from the snapshot saved in the agent's state file. CollectNewDataClasses
 * drives the flow: it loads the saved snapshot and calls FetchSystemValue. When the snapshot has
 * changed, it rewrites the state file and hands the new snapshot to the collector.
 * FetchSystemValue combines the base board, processor and computer system queries with a
 * manufacture date derived from the identifying number, and with a born-on date read from two
 * registry sources in turn. The query and registry readers are protected virtual, so a subclass
 * can replace each source.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.System;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace IXVEVO.ActiveHealth.Agents.System
{
    /// <summary>
    /// Agent named "System"; its state file holds the last reported SystemDataClass as JSON.
    /// </summary>
    public class SystemAgent : Agent
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(SystemAgent));

        public override String Name
        {
            get { return "System"; }
        }

        public override Type DataClassType
        {
            get { return typeof(SystemDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.SYSTEM_DEFAULT; }
        }

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // A null result is treated as nothing saved, so the current snapshot is then always
            // reported.
            SystemDataClass savedSystemDataClass = DataClassUtils.DeserializeFromJson<SystemDataClass>(agentStateFile);
            DataClass currentSystemDataClass = FetchSystemValue();
            // A null snapshot means a required query failed; nothing is saved or reported, so the
            // old state stays and is compared against next run.
            if (currentSystemDataClass != null)
            {
                // Equals ignores the DateTime stamp, so a snapshot that differs only in collection
                // time counts as unchanged and is neither saved nor reported again.
                if (savedSystemDataClass == null ||
                    !savedSystemDataClass.Equals(currentSystemDataClass))
                {
                    // The state file is written before the collector is called, so the next run
                    // compares against this snapshot even if Collect throws.
                    FileVersioning.Instance.AddJsonSerializable(agentStateFile, currentSystemDataClass);
                    dataClassColector.Collect(this, currentSystemDataClass, true);
                }
            }
        }

        /// <summary>
        /// Returns null when the base board or computer system query throws, or when the computer
        /// system query yields no row; a processor query failure only leaves the processor names
        /// null.
        /// </summary>
        private DataClass FetchSystemValue()
        {
            String processor1 = null;
            String processor2 = null;
            String platformID = null;
            String CTNumber = null;

            AgentDataQuery baseBoardResult;
            try
            {
                baseBoardResult = GetBaseBoardQueryResult();
                baseBoardResult.MoveNext();
                // Product is cut to 8 characters and SerialNumber to 16.
                platformID = CropField(baseBoardResult.ReadString("Product"), 8);
                CTNumber = CropField(baseBoardResult.ReadString("SerialNumber"), 16);
            }
            catch (Exception bbQueryException)
            {
                String unableToQueryBoards = "Error while fetching values from WMI (BaseBoard table): " + bbQueryException.Message;
                LOG.Warn(unableToQueryBoards, bbQueryException);
                EventLogUtils.WriteEntryInEvents(unableToQueryBoards, EventLogEntryType.Warning, WindowsEventCodes.SYSTEM_UNABLE_TO_READ_WMI);
                // Base board data is required, so no snapshot is produced and the later queries
                // are not run.
                return null;
            }

            AgentDataQuery processorsResult;
            try
            {
                processorsResult = GetProcessorsQueryResult();
                processorsResult.MoveNext();
                processor1 = processorsResult.ReadString("Name");
                // Only the first two processor rows are read; further rows are ignored, and with a
                // single row Processor2 stays null.
                if (processorsResult.MoveNext())
                {
                    processor2 = processorsResult.ReadString("Name");
                }
            }
            catch (Exception processorQueryException)
            {
                LOG.Error("Couldn't find processors' name", processorQueryException);
                EventLogUtils.WriteEntryInEvents("Couldn't find processors' name: " + processorQueryException.Message, EventLogEntryType.Warning, WindowsEventCodes.SYSTEM_UNABLE_TO_FIND_PROCESSORS);
            }

            AgentDataQuery computerSystemResult;

            try
            {
                computerSystemResult = GetComputerSystemQueryResult();

            }
            catch (Exception fetchException)
            {
                String unableToQueryCpuTypes = "Error while fetching values from WMI (ComputerSystem table): " + fetchException.Message;
                LOG.Warn(unableToQueryCpuTypes, fetchException);
                EventLogUtils.WriteEntryInEvents(unableToQueryCpuTypes, EventLogEntryType.Warning, WindowsEventCodes.SYSTEM_UNABLE_TO_READ_WMI);
                return null;
            }

            // The identifying number is fetched before the computer system row is read; MfgDate
            // takes whatever TimeUtils decodes from it, null included.
            String identifyingNumber = GetIdentifyingNumber();

            DateTime? mfgDate = TimeUtils.DecodeManufactureDateTimeFromSerialNumber(identifyingNumber);

            // Only the first computer system row is used; with no row the method returns null even
            // though the other queries succeeded.
            if (computerSystemResult.MoveNext())
            {
                SystemDataClass systemDataClass = new SystemDataClass();
                systemDataClass.Name = computerSystemResult.ReadString("Name");
                systemDataClass.Manufacturer = computerSystemResult.ReadString("Manufacturer");
                systemDataClass.Model = computerSystemResult.ReadString("Model");
                systemDataClass.Type = computerSystemResult.ReadString("SystemType");
                systemDataClass.Processors = computerSystemResult.ReadInt("NumberOfProcessors");
                systemDataClass.DateTime = DateTime.Now;
                systemDataClass.MfgDate = mfgDate;
                systemDataClass.Processor1 = processor1;
                systemDataClass.Processor2 = processor2;
                systemDataClass.PlatformID = platformID;
                systemDataClass.CTNumber = CTNumber;
                systemDataClass.BornOnDate = ReadBornOnDate();

                return systemDataClass;
            }
            return null;
        }

        /// <summary>
        /// Truncates to at most length characters; null, empty and shorter strings come back
        /// unchanged, e.g. "ABCDEFGHIJ" with length 8 becomes "ABCDEFGH".
        /// </summary>
        private String CropField(String value, int length)
        {
            if (!String.IsNullOrEmpty(value) && value.Length > length)
            {
                return value.Substring(0, length);
            }
            return value;
        }

        /// <summary>
        /// Each of these factories builds one WMI query; overriding them lets a subclass supply
        /// other results without querying WMI.
        /// </summary>
        protected virtual AgentDataQuery GetProcessorsQueryResult()
        {
            return new AgentDataQuery("SELECT Name FROM Win32_Processor");
        }

        protected virtual AgentDataQuery GetComputerSystemQueryResult()
        {
            return new AgentDataQuery("SELECT * FROM Win32_ComputerSystem");
        }

        protected virtual AgentDataQuery GetBaseBoardQueryResult()
        {
            return new AgentDataQuery("SELECT * FROM Win32_BaseBoard");
        }

        protected virtual string GetIdentifyingNumber()
        {
            // The returned string feeds the manufacture-date decoding in FetchSystemValue.
            return WmiUtils.GetSingleWmiValue(@"root\cimv2:Win32_ComputerSystemProduct", "IdentifyingNumber");
        }

        /// <summary>
        /// ReadBornOnDate treats a null return as absent and parses any other string as yyyyMMdd.
        /// </summary>
        protected virtual string ReadBodFromDordalioRegistryEntry()
        {
            return RegistryUtils.ReadValue(Registry.LocalMachine, 
                ActiveHealthConstants.VelvitoCalmelixRegistryPath + @"\HPActiveSupport\HPSF\Warranty", "Born_On_Date");
        }

        protected virtual DateTime? ReadBodFromWin8RegistryEntry()
        {
            DateTime? bornOnDate = null;
            try
            {
                // Any failure from here on, such as a missing key or value or an array shorter
                // than eight bytes, leaves bornOnDate null because the catch below swallows it.
                byte[] endOfOobeTime = (byte[])Registry.GetValue(Registry.LocalMachine + @"\Software\Microsoft\Windows\CurrentVersion\OOBE\Stats",
                    "EndTimeStamp", RegistryValueKind.Binary);
                // Each field is a two-byte unsigned integer: year from bytes 0-1, month from 2-3
                // and day from 6-7.
                byte[] yearBytes = new byte[2] { endOfOobeTime[0], endOfOobeTime[1] };
                byte[] monthBytes = new byte[2] { endOfOobeTime[2], endOfOobeTime[3] };
                byte[] dayBytes = new byte[2] { endOfOobeTime[6], endOfOobeTime[7] }; // byte 4 & 5 are days of week

                // BitConverter uses the machine's byte order, so on a little-endian machine month
                // bytes {0x0C, 0x00} give 12.
                UInt16 day = BitConverter.ToUInt16(dayBytes, 0);
                UInt16 month = BitConverter.ToUInt16(monthBytes, 0);
                UInt16 year = BitConverter.ToUInt16(yearBytes, 0);

                // Any time of day in the timestamp is dropped; an out-of-range year, month or day
                // makes the constructor throw, and the result stays null.
                bornOnDate = new DateTime(year, month, day);
            }
            catch (Exception) { } // If FormatException or OverflowException or NullReferenceException

            return bornOnDate;
        }

        /// <summary>
        /// The registry entry under MellaDorRegistryPath is tried first; the OOBE timestamp is used
        /// only when that entry is missing, unparseable or parses to no value.
        /// </summary>
        private DateTime? ReadBornOnDate()
        {
            DateTime? bornOnDate = null;

            String bodStr = ReadBodFromDordalioRegistryEntry();
            if (bodStr != null)
            {
                try
                {
                    // Only the yyyyMMdd layout is passed as an allowed format.
                    bornOnDate = TimeUtils.ParseDateTime(bodStr, new string[] { "yyyyMMdd" });
                    if (bornOnDate.HasValue)
                    {
                        return bornOnDate;
                    }
                }
                catch (Exception) { } // format exception, ommit
            }

            return ReadBodFromWin8RegistryEntry();
        }
    }
}
