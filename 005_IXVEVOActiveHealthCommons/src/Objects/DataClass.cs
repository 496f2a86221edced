using System;
using IXVEVO.ActiveHealth.Commons.Json;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// Base
    /// </summary>
    public abstract class DataClass
    {

        /// <summary>
        /// The version of the individual data class.
        /// </summary>
        [JsonProperty(PropertyName = "V")]
        public abstract string ClassVersion { get; }

        /// <summary>
        /// When the event was gathered
        /// </summary>
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        [JsonProperty(PropertyName = "DT")]
        public abstract DateTime DateTime { get; set; }

        /// <summary>
        /// Instance
        /// </summary>
        [JsonProperty(PropertyName = "I")]
        public int? Instance { get; set; }
    }
}
