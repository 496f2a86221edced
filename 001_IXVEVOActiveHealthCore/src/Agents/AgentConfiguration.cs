/*
 * Holds one agent's parsed rules, keyed by configuration name (the Country and Platform keys are
 * named here), and renders them as a readable summary for debug logging.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.ActiveHealth.Core.Agents
{
	public class AgentConfiguration
	{
		public const string CONFIGURATION_COUNTRY = "Country";
		public const string CONFIGURATION_PLATFORM = "Platform";

		public string AgentName { get; set; }

		public Dictionary<string, List<AgentConfigurationRule>> Configurations;

		public override string ToString()
		{
			string configStr = "[" + AgentName + "]";

			// Configurations must be set before this runs. The parser always sets it. Example:
			// agent Foo with Country rules US and excluded BR renders as "[Foo]" followed by "\n *
			// Country = US, NOT BR".
			foreach(var kvp in Configurations)
			{
				configStr += "\n * " + kvp.Key + " = " + string.Join(", ",
					kvp.Value.ConvertAll(new Converter<AgentConfigurationRule, string>(rule => (rule.Mode == AgentConfigurationRule.RuleMode.EXCLUDE ? "NOT " : "") + rule.Value))
					.ToArray());
			}

			return configStr;
		}
	}
}
