/*
 * Defines a single condition. An INCLUDE rule matches only its exact value. An EXCLUDE rule
 * matches every value except its own. Both compare strings with ordinal, case-sensitive equality.
 */
namespace IXVEVO.ActiveHealth.Core.Agents
{
	public class AgentConfigurationRule
	{
		public enum RuleMode
		{
			INCLUDE,
			EXCLUDE
		}

		public RuleMode Mode { get; set; }
		public string Value { get; set; }

		public bool Matches(string valueToCheckAgainst)
		{
			if(Mode == RuleMode.INCLUDE)
			{
				return Value == valueToCheckAgainst;
			}

			return Mode == RuleMode.EXCLUDE && Value != valueToCheckAgainst;
		}
	}
}
