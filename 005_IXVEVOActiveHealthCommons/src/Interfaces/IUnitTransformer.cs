using IXVEVO.ActiveHealth.Commons.Objects;

namespace IXVEVO.ActiveHealth.Commons.Interfaces
{
    /// <summary>
    /// Changes the unit that the agent runner built before it is written with the data.
    /// </summary>
    public interface IUnitTransformer
    {
        void Transform(Unit unit);
    }
}
