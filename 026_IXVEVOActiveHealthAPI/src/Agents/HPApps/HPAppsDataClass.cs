using System;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.API.Agents.HPApps
{
    /// <summary>
    /// One installed application of the maker.
    /// </summary>
    [DataClassKey("7.33")]
    public class HPAppsDataClass : DataClass
    {
        public override string ClassVersion => "1.0";
        public override DateTime DateTime { get; set; }

        [JsonProperty("1")]
        public string Name { get; set; }
        [JsonProperty("2")]
        public string Version { get; set; }
        [JsonProperty("3")]
        public string Publisher { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as HPAppsDataClass;
            return other != null && Name == other.Name && Version == other.Version && Publisher == other.Publisher;
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode() ^ (Version ?? "").GetHashCode();
        }
    }
}
