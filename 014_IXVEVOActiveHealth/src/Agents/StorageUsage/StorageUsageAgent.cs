/*
 * Measures the megabytes used by the current user's media folders, the rest of the user profile,
 * program and application-data folders and the Windows folder, and derives the used disk space not
 * covered by any of them. CollectNewDataClasses builds a StorageUsageDataClass from GetFolderSize
 * calls and two WMI queries. It compares that snapshot with the one stored in the agent state file
 * and stores and collects it only when a size differs. GetFolderSize reports an unreadable folder
 * as -1, which the sums treat as 0. The folder and query methods are virtual, so a subclass can
 * replace them.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.Agents;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.StorageUsage;
using log4net;

namespace IXVEVO.ActiveHealth.Agents.StorageUsage
{
    public class StorageUsageAgent : IXVEVO.ActiveHealth.Commons.Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(StorageUsageAgent));

        public override string Name => "StorageUsage";

        public override Type DataClassType => typeof(StorageUsageDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.QUERY_ERROR;

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // If this comes back null, Equals returns false, so the first run always stores and
            // collects a snapshot.
            var previousDataClass = DataClassUtils.DeserializeFromJson<StorageUsageDataClass>(agentStateFile);
            var dataClass = new StorageUsageDataClass();
            // The timestamp is not part of Equals, so a new time alone never causes a new record.
            dataClass.DateTime = DateTime.Now;
            // Running total in MB of every category assigned below, used later to derive
            // OtherSpace. A folder that could not be read (-1) keeps its marker but counts as 0 in
            // the sums.
            var foldersSize = 0;
            // The assignment sits inside Math.Max, so the property keeps a -1 marker while the
            // running total adds 0.
            foldersSize += Math.Max(0, dataClass.Documents = GetFolderSize(Environment.SpecialFolder.Personal));
            foldersSize += Math.Max(0, dataClass.Videos = GetFolderSize(Environment.SpecialFolder.MyVideos));
            foldersSize += Math.Max(0, dataClass.Pictures = GetFolderSize(Environment.SpecialFolder.MyPictures));
            foldersSize += Math.Max(0, dataClass.Music = GetFolderSize(Environment.SpecialFolder.MyMusic));

            // Left unclamped because its sign decides below whether Other becomes -1.
            var userFolderSize = GetFolderSize(Environment.SpecialFolder.UserProfile);
            // Clamped once here because both values are subtracted from Other and added to
            // Applications.
            var appDataSize = Math.Max(0, GetFolderSize(Environment.SpecialFolder.ApplicationData));
            var localAppDataSize = Math.Max(0, GetFolderSize(Environment.SpecialFolder.LocalApplicationData));
            // Documents, Videos, Pictures, Music and the application data folders are subtracted
            // because they sit inside the profile. For example, a profile of 10000 MB with 3000 + 2000 + 1500 + 500 gives
            // Other = 3000. An unreadable profile makes Other -1 too.
            foldersSize += Math.Max(0, dataClass.Other = userFolderSize < 0 ? -1 : userFolderSize - Math.Max(0, dataClass.Documents) - Math.Max(0, dataClass.Videos) -
                                             Math.Max(0, dataClass.Pictures) - Math.Max(0, dataClass.Music) - appDataSize - localAppDataSize);

            // Each term is already clamped, so Applications is never negative and needs no
            // Math.Max in the sum.
            foldersSize += dataClass.Applications = (
                Math.Max(0, GetFolderSize(Environment.SpecialFolder.ProgramFiles))
                + Math.Max(0, GetFolderSize(Environment.SpecialFolder.ProgramFilesX86))
                + Math.Max(0, GetFolderSize(Environment.SpecialFolder.CommonApplicationData))
                + appDataSize
                + localAppDataSize);

            foldersSize += Math.Max(0, dataClass.OperatingSystem = GetFolderSize(Environment.SpecialFolder.Windows));

            /*************************** DISKS **************************/
            var totalDiskSize = 0;
            try
            {
                var diskDriveResultSet = GetDiskDriveWmiQuery();

                while (diskDriveResultSet.MoveNext())
                {
                    // WMI reports Size in bytes, so each drive is truncated to MB, e.g.
                    // 512,110,190,592 bytes gives 488,386 MB.
                    totalDiskSize += (int)(diskDriveResultSet.ReadLong("Size") / 1024 / 1024);
                }
            }
            catch (Exception e)
            {
                var msg = "Exception while gathering total disk size. Message = " + e.Message + "\n" + e.StackTrace;
                LOG.Warn(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning,
                    WindowsEventCodes.TOTALSPACEQUERY_ERROR);
            }

            // A zero total, from a failed query or from no drives, marks OtherSpace as unknown.
            if (totalDiskSize == 0)
            {
                dataClass.OtherSpace = -1;
            }
            else
            {
                try
                {
                    var logicalDiskResultSet = GetLogicalDiskWmiQuery();

                    while (logicalDiskResultSet.MoveNext())
                    {
                        // Subtracting each logical disk's free space turns the drive total into
                        // used space.
                        totalDiskSize -= (int)(logicalDiskResultSet.ReadLong("FreeSpace") / 1024 / 1024);
                    }

                    // Used space not explained by the folder categories, e.g. 488,386 total minus
                    // 200,000 free minus 150,000 in folders gives OtherSpace 138,386.
                    dataClass.OtherSpace = totalDiskSize - foldersSize;
                }
                catch (Exception e)
                {
                    // OtherSpace then keeps its default of 0, not -1.
                    var msg = "Exception while gathering used disk space. Message = " + e.Message + "\n" +
                              e.StackTrace;
                    LOG.Warn(msg);
                    EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning,
                        WindowsEventCodes.USEDSPACEQUERY_ERROR);
                }
            }

            if (!dataClass.Equals(previousDataClass))
            {
                // The new state is written before collection, so the next run compares against
                // this snapshot.
                FileVersioning.Instance.AddJsonSerializable(agentStateFile, dataClass);
                dataClassColector.Collect(this, dataClass, true);
            }
        }

        /// <summary>
        /// Returns the size in whole MB, rounded down, e.g. 1,572,864 bytes gives 1. A path that
        /// does not exist gives 0, and any exception gives -1.
        /// </summary>
        protected virtual int GetFolderSize(Environment.SpecialFolder folder)
        {
            try
            {
                var directory = Environment.GetFolderPath(folder);
                var size = 0L;
                if (Directory.Exists(directory))
                {
                    size = FileSystemUtils.FolderSize(new DirectoryInfo(directory));
                }

                return (int) (size / 1024 / 1024);
            }
            catch (UnauthorizedAccessException e)
            {
                var msg = "Unauthorized access to directory. Message = " + e.Message + "\n" + e.StackTrace;
                LOG.Warn(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.UNAUTH_FILEQUERY);
                return -1;
            }
            catch (Exception e)
            {
                var msg = "Error accessing directory. Message = " + e.Message + "\n" + e.StackTrace;
                LOG.Warn(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.ERROR_FILEQUERY);
                return -1;
            }
        }

        protected virtual AgentDataQuery GetDiskDriveWmiQuery()
        {
            // Lists physical drives, whose Size column is summed above.
            return new AgentDataQuery("SELECT * FROM Win32_DiskDrive");
        }

        protected virtual AgentDataQuery GetLogicalDiskWmiQuery()
        {
            // Lists logical volumes, whose FreeSpace column is subtracted above.
            return new AgentDataQuery("SELECT * FROM Win32_LogicalDisk");
        }
    }
}
