using System.Collections.Generic;
using IXVEVO.ActiveHealth.Commons.Json;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// Basically does most of its stuff on its own so it can be injected
    /// as well as created
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Unit the event comes from
        /// </summary>
        [JsonProperty(PropertyName = "unit")]
        public Unit Unit { get; set; }

        /// <summary>
        /// Different values being shouted about
        /// </summary>
        [JsonProperty(PropertyName = "events"), JsonConverter(typeof(DataClassListConverter))]
        public List<DataClass> DataClasses { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Event()
        {
            // Starts empty, so callers can add to it without a null check.
            DataClasses = new List<DataClass>();
        }
    }
}
