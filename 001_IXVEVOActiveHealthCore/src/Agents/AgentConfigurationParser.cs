/*
 * Turns a compact configuration string into one AgentConfiguration per agent block. A regular
 * expression finds each block of the form Agent={Config={v1,^v2},Config2={...}}. The captured
 * names and value lists are paired by index. Each value becomes an include rule, or an exclude
 * rule when it starts with "^".
 */
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using log4net;

namespace IXVEVO.ActiveHealth.Core.Agents
{
	
	public class AgentConfigurationParser
	{
		private static readonly ILog LOG = LogManager.GetLogger(typeof(AgentConfigurationParser));
		/// <summary>
		/// Names and values may contain only word characters, with an optional leading "^" on a
		/// value. The outer repetition is lazy, so each Match holds one agent block. Text between
		/// blocks that does not fit the pattern is skipped by Matches.
		/// </summary>
		private const string CONFIGURATION_REGEX_PATTERN = "(?:(?<Agent>\\w+)={(?:,?(?<Configuration>\\w+)={(?<Value>(?:,?\\^?[\\w]+)+)})+?})+?";

		public List<AgentConfiguration> Parse(string configurationString)
		{
			var configurations = new List<AgentConfiguration>();
			// A null or empty input yields an empty list, so the caller removes no agents by rule.
			if (string.IsNullOrEmpty(configurationString))
			{
				LOG.Info("No configuration was informed");
				return configurations;
			}

			Regex rgxp = new Regex(CONFIGURATION_REGEX_PATTERN);

			foreach (Match agentMatch in rgxp.Matches(configurationString))
			{
				Dictionary<string, List<AgentConfigurationRule>> configs = new Dictionary<string, List<AgentConfigurationRule>>();
				AgentConfiguration config = new AgentConfiguration()
				{
					AgentName = agentMatch.Groups["Agent"].Value.Trim(),
					Configurations = configs
				};

				var configurationCaptures = agentMatch.Groups["Configuration"];
				var valueCaptures = agentMatch.Groups["Value"];
				// Within one agent, each Configuration capture is followed by exactly one Value
				// capture in the same repetition, so index i pairs a name with its own value list.
				for (int i = 0; i < configurationCaptures.Captures.Count; i++)
				{

					string configurationName = configurationCaptures.Captures[i].Value.Trim();
					// Example: the agent block "Foo={Country={US,^BR}}" gives the value capture
					// "US,^BR", which splits to "US" and "^BR".
					string[] configurationValues = valueCaptures.Captures[i].Value.Split(',');
					var rules = new List<AgentConfigurationRule>();

					foreach (string value in configurationValues)
					{
						AgentConfigurationRule.RuleMode mode = AgentConfigurationRule.RuleMode.INCLUDE;
						string theValue = value.Trim();

						// "^BR" becomes an EXCLUDE rule with the value "BR". A value without the
						// caret stays INCLUDE.
						if (theValue.StartsWith("^"))
						{
							mode = AgentConfigurationRule.RuleMode.EXCLUDE;
							theValue = theValue.Remove(0, 1);
						}

						rules.Add(new AgentConfigurationRule
						{
							Mode = mode,
							Value = theValue
						});
					}
					// If the same configuration name appears twice in one agent, the later list
					// replaces the earlier one.
					configs[configurationName] = rules;
				}

				configurations.Add(config);
			}

			return configurations;
		}
	}
}
