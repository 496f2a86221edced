/*
 * Exposes one agent's stored history as a typed collection. The first use of each DataSource<T>
 * loads all agents and maps data class type names to them. Each new instance fills itself from the
 * matching agent's history file.
 */
using IXVEVO.ActiveHealth.API.Agents;
using IXVEVO.ActiveHealth.API.History;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ActiveHealth.API
{
    public class DataSource<T> : Collection<T> where T : DataClass
    {
        private static Dictionary<string, Agent> _dataClassesAgents = new Dictionary<string, Agent>();

        static DataSource()
        {
            var loader = new DefaultAgentLoader();
            var agents = loader.LoadAgents();
            foreach (var agent in agents)
            {
                // When two agents report the same data class type, the later one wins.
                _dataClassesAgents[agent.DataClassType.FullName] = agent;
            }
        }

        public DataSource()
        {
            // Throws KeyNotFoundException when no loaded agent reports T as its data class type.
            var correspondingAgent = _dataClassesAgents[typeof(T).FullName];
            var historyFile = HistoryFile.FileForAgent(correspondingAgent, 10 * 1024 * 1024);
            historyFile.LoadFromFile(true);
            // Each history entry is cast to T, so an entry of another type throws
            // InvalidCastException.
            foreach (T item in historyFile.DeserealizedList)
                Items.Add(item);
        }
    }
}
