/*
 * Builds the AgentRunner used to generate agent output files. It uses CoreAgentLoader for the
 * agent set, registers itself as the runner's unit transformer, and applies thread and
 * history-size limits from the INI and CPS settings. GetFilesForAgents runs the agents and returns
 * the files they produced. Transform adjusts each unit before it is written.
 */
using IXVEVO.ActiveHealth.API.DataGeneration;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.Core.Agents;
using IXVEVO.ActiveHealth.Core.Objects;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using log4net;
using System.Collections.Generic;
using System.IO;

namespace IXVEVO.ActiveHealth.Core.Json
{
    internal class JsonBuilder: IUnitTransformer
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(JsonBuilder));
        private AgentRunner _agentRunner;

        public JsonBuilder()
        {
            _agentRunner = new AgentRunner(new CoreAgentLoader());
            _agentRunner.UnitTransformer = this;

            int maxThreads = ActiveHealthProperties.MaxConcurrentThreads;
            // An unset INI value reads as int.MinValue, so only a positive value replaces the
            // runner's default concurrency.
            if (maxThreads > 0)
            {
                _agentRunner.MaxConcurrentAgents = maxThreads;
            }

            int maxHistoryFileSizeBytes = 0;
            int? cpsMaxHistoryFileSize = new CpsConfigFile(new BaseCloudProperties(), true).ReadIntProperty("MaxHistoryFileSize");
            if (cpsMaxHistoryFileSize != null)
            {
                // The CPS value is in megabytes. For example, 5 becomes 5 * 1024 * 1024 =
                // 5,242,880 bytes.
                maxHistoryFileSizeBytes = cpsMaxHistoryFileSize.Value * 1024 * 1024;
            }
            if (ActiveHealthProperties.MaxHistoryFileSize > 0)
            {
                // A positive local INI value, taken as bytes, overrides the CPS value.
                maxHistoryFileSizeBytes = ActiveHealthProperties.MaxHistoryFileSize;
            }
            if (maxHistoryFileSizeBytes > 0)
            {
                _agentRunner.MaxHistoryFileSize = maxHistoryFileSizeBytes;
            }

        }

        internal List<FileInfo> GetFilesForAgents()
        {
            return _agentRunner.Run();
        }

        public void Transform(Unit unit)
        {
            // On Dordalio units without Lighthouse installed, the UUID is reported in place of the
            // serial number.
            if (ActiveHealthContext.Instance.IsDordalio && LighthouseInformation.Installed == false)
            {
                LOG.Debug("Replacing SerialNumber by UUID");
                unit.SerialNumber = unit.Uuid;
            }
        }
    }
}
