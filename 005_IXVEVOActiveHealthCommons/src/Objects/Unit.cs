using IXVEVO.ActiveHealth.Commons.Utils;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// The machine that the events come from.
    /// </summary>
    public class Unit
    {
        [JsonProperty(PropertyName = "sn")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// This machine, as its BIOS and system product tell.
        /// </summary>
        public static Unit CreateDefault()
        {
            return new Unit
            {
                SerialNumber = WmiUtils.GetSingleWmiValue("Win32_BIOS", "SerialNumber"),
                Uuid = WmiUtils.GetSingleWmiValue("Win32_ComputerSystemProduct", "UUID")
            };
        }

        public override bool Equals(object obj)
        {
            Unit other = obj as Unit;
            return other != null && other.SerialNumber == SerialNumber && other.Uuid == Uuid;
        }

        public override int GetHashCode()
        {
            return (SerialNumber ?? "").GetHashCode() ^ (Uuid ?? "").GetHashCode();
        }
    }
}
