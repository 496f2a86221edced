/*
 * Loads agents through the base loader, then drops every agent without a service controller, so
 * callers can use ServiceController without null checks.
 */
using IXVEVO.ActiveHealth.API.Agents;
using IXVEVO.ActiveHealth.Commons;

namespace IXVEVO.ActiveHealth.Service.Agents
{
    internal class ServiceAgentsLoader : DefaultAgentLoader
    {
        public override System.Collections.Generic.List<Agent> LoadAgents()
        {
            base.LoadAgents();
            FilterAgents();
            return _agents;
        }

        private void FilterAgents()
        {
            _agents.RemoveAll(agent => agent.ServiceController == null);
        }
    }
}
