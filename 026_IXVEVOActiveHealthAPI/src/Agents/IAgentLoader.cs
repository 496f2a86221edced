using System.Collections.Generic;
using IXVEVO.ActiveHealth.Commons;

namespace IXVEVO.ActiveHealth.API.Agents
{
    /// <summary>
    /// Finds the agents that a run or the service works with.
    /// </summary>
    public interface IAgentLoader
    {
        List<Agent> LoadAgents();
    }
}
