/*
 * Declares a settable Detected string and an ID that Json.NET serialization skips.
 */
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace IXVEVO.ActiveHealth.Commons
{
    public interface IDetectable
    {
        string Detected { get; set; }
        [JsonIgnore]
        string ID { get; }
    }
}
