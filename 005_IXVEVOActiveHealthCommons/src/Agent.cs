/*
 * Defines the base class for an agent. Each subclass supplies a name, a data class type, a default
 * error code and the data-collection step. The base class builds that agent's data folder paths
 * from the name under two fixed roots.
 */
using System;
using System.IO;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Commons
{
    public abstract class Agent
    {
        public abstract String Name { get; }
        public abstract Type DataClassType { get; }
        public abstract WindowsEventCodes DefaultErrorCode { get; }
        public String AdditionalDataFolder
        {
            // Example: Name "Foo" gives "<CommonDataFolderPath>\Agent Data\Foo", so two agents
            // with the same Name share one folder.
            get { return String.Format(@"{0}\{1}\{2}", ActiveHealthConstants.CommonDataFolderPath, "Agent Data", Name); }
        }
        public String AdditionalSharedDataFolder(string shareName)
        {
            // The path does not include Name, so every agent asking for the same shareName gets
            // the same "_Shared" folder.
            return String.Format(@"{0}\{1}\{2}\{3}", ActiveHealthConstants.CommonDataFolderPath, "Agent Data", "_Shared", shareName);
        }

        public String AdditionalExecutableDataFolder
        {
            get { return String.Format(@"{0}\{1}\{2}", ActiveHealthConstants.BaseExecutablePath, "Executable Agent Data", Name); }
        }

        public String AdditionalSharedExecutableDataFolder(string shareName)
        {
            return String.Format(@"{0}\{1}\{2}\{3}", ActiveHealthConstants.BaseExecutablePath, "Executable Agent Data", "_Shared", shareName);
        }

        /// <summary>
        /// Both controllers are null unless a subclass overrides them.
        /// </summary>
        public virtual IAgentViewController ViewController { get { return null; } }
        public virtual IAgentServiceController ServiceController { get { return null; } }

        public abstract void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector);
    }
}
