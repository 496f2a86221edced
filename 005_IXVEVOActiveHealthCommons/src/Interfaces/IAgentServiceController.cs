namespace IXVEVO.ActiveHealth.Commons.Interfaces
{
    /// <summary>
    /// The part of an agent that the service sets up once, runs every cycle and closes on stop.
    /// </summary>
    public interface IAgentServiceController
    {
        void Setup(Agent agent);
        void Run();
        void Close();
    }
}
