/*
 * Loads the base agent set and then prunes it in two passes. The first pass drops agents whose
 * country or platform rules, from the CPS "AgentConfigurationString", fit neither the machine's
 * region nor its baseboard product. The second pass keeps an agent only when the persisted
 * execution counter is a multiple of its skip count plus one. The HP Apps agent is added after
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IXVEVO.ActiveHealth.API.Agents;
using IXVEVO.ActiveHealth.API.Agents.HPApps;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using log4net;

namespace IXVEVO.ActiveHealth.Core.Agents
{
	public class CoreAgentLoader : DefaultAgentLoader
	{
		private static readonly ILog LOG = LogManager.GetLogger(typeof (CoreAgentLoader));
		/// <summary>
		/// This field is assigned in LoadAgents before FilterAgents reads it, so FilterAgents
		/// depends on that call order.
		/// </summary>
		private CpsConfigFile _cpsFile;

		public override List<Agent> LoadAgents()
		{
			base.LoadAgents();
			//Add "core" agents
			_cpsFile = new CpsConfigFile(new BaseCloudProperties(), true);
			FilterAgents();
			// Because this agent is added after filtering, neither the rules nor the skip counts
			// ever remove it.
			_agents.Add(new HPAppsAgent());
			return _agents;
		}

		private void FilterAgents()
		{
			// The counter advances once per load, even when every agent ends up skipped.
			int executionCount = ReadAndUpdateExecutionCount();

			LOG.InfoFormat("Execution #{0}, checking which agents to skip...", executionCount);

			//1- remove even more agents by looking at the agent configuration string
			string agentConfigurationString = _cpsFile.ReadStringProperty("AgentConfigurationString");
			string country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			string platform = WmiUtils.GetSingleWmiValue("root\\cimv2:Win32_BaseBoard", "Product");
			foreach (var agentToBeRemoved in GetAgentsToBeRemoved(agentConfigurationString, country, platform))
			{
				// Removal matches the agent name exactly and case-sensitively against the name
				// written in the configuration string.
				_agents.RemoveAll(agent => agent.Name.Equals(agentToBeRemoved));
			}

			//2- Remove the rest of the agents by looking at tag name = agent name
			_agents.RemoveAll(
				agent =>
				{
					int? executeAfter = _cpsFile.ReadIntProperty(agent.Name);

					// An agent with no entry of its own name in the CPS file is dropped, and a
					// warning is written to the Windows event log.
					if (executeAfter == null)
					{
						string message = string.Format("Agent {0} not present in the configuration file, skipping...",
							agent.Name);
						LOG.Warn(message);
						EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Warning, Commons.Objects.WindowsEventCodes.AGENT_CPS_CONFIG_FALLBACK);
						return true;
					}

					// Worked example: executeAfter 2 gives a divisor of 3, so the agent runs on
					// executions 3, 6, 9 and so on. executeAfter 0 gives a divisor of 1, so it
					// runs every time. After the counter wraps to 0, every agent with an entry
					// runs.
					int? timesToSkip = executeAfter + 1;
					bool skip = executionCount % timesToSkip != 0;

					if (skip)
					{
						LOG.DebugFormat("Skipping {0} (skip-count: {1})", agent.Name, executeAfter);
					}
					else
					{
						LOG.DebugFormat("Running agent {0} (skip-count: {1})", agent.Name, executeAfter);
					}
					return skip;
				}
			);
		}

		/// <summary>
		/// An agent with neither a Country nor a Platform key is never listed. Because any one
		/// matching rule is enough, mixed lists act as a union. For example, with the rules
		/// "US,^BR", a unit in FR passes through ^BR, and a unit in BR passes through neither rule,
		/// so it is removed.
		/// </summary>
		public List<string> GetAgentsToBeRemoved(string agentConfigurationsJson, string countryCode, string platform)
		{
			List<string> agentsToBeRemoved = new List<string>();
			var agentConfigurations = new AgentConfigurationParser().Parse(agentConfigurationsJson);

			foreach (var agentConfig in agentConfigurations)
			{
				LOG.Debug("Agent configuration found:\n" + agentConfig.ToString());

				List<AgentConfigurationRule> ruleList;
				if (agentConfig.Configurations.TryGetValue(AgentConfiguration.CONFIGURATION_COUNTRY, out ruleList))
				{
					bool agentIsApplicableForCountry = ruleList.Exists(rule => rule.Matches(countryCode));
					if (!agentIsApplicableForCountry)
					{
						LOG.InfoFormat("Removing agent {0} due to country rules existing, but there's no rule that matches the unit's country {1}", agentConfig.AgentName, countryCode);
						agentsToBeRemoved.Add(agentConfig.AgentName);
						// Skipping the platform check here keeps a name from being added twice for
						// the same block. The same name can still appear more than once if the
						// string holds several blocks for it.
						continue; //No need to continue as this agent was already flagged to be removed
					} 
				}

				if(agentConfig.Configurations.TryGetValue(AgentConfiguration.CONFIGURATION_PLATFORM, out ruleList))
				{
					bool agentIsApplicableForPlatform = ruleList.Exists(rule => rule.Matches(platform));
					if (!agentIsApplicableForPlatform)
					{
						LOG.InfoFormat("Removing agent {0} due to platform rules existing, but there's no rule that matches the unit's platform {1}", agentConfig.AgentName, platform);
						agentsToBeRemoved.Add(agentConfig.AgentName);
					}
				}
			}

			return agentsToBeRemoved;
		}

		/// <summary>
		/// A missing or empty status file counts as 0, so the first execution is 1. At int.MaxValue
		/// the counter wraps to 0 instead of overflowing. Convert.ToInt32 throws on non-numeric
		/// file text.
		/// </summary>
		private int ReadAndUpdateExecutionCount()
		{
			int executionCount = 0;

			FileInfo statusFile = new FileInfo(ActiveHealthConstants.StatusFilePath);
			if (statusFile.Exists)
			{
				string current = File.ReadAllText(statusFile.FullName);
				if (current != string.Empty)
				{
					executionCount = Convert.ToInt32(current);
				}
			}
			if (executionCount == int.MaxValue)
			{
				executionCount = 0;
			}
			else
			{
				executionCount++;
			}

			Commons.Objects.FileVersioning.Instance.AppendString(statusFile, executionCount.ToString());

			return executionCount;
		}
	}
}
