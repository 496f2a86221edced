using IXVEVO.ActiveHealth.Commons.Objects;

namespace IXVEVO.ActiveHealth.Commons.Interfaces
{
    /// <summary>
    /// Receives each data class an agent collects; canPublish false keeps it out of the upload.
    /// </summary>
    public interface IDataClassCollector
    {
        void Collect(Agent collectorAgent, DataClass dataClass, bool canPublish = true);
    }
}
