/*
 * Holds one thermal reading (its kind, sensor name, whole-number state and source), written to
 * JSON under short numeric keys, with equality and hashing over those four fields but not over the
 * timestamp.
 */
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.Thermal
{
    [DataClassKey("7.17")]
    public class ThermalDataClass : DataClass
    {
        /// <summary>
        /// Values for ThermalType: the agent tags fan readings with the second constant and every
        /// other reading with the first.
        /// </summary>
        public const string THERMAL_TYPE_SENSOR = "Sensor";
        public const string THERMAL_TYPE_FAN = "Fan";
        public override string ClassVersion
        {
            get
            {
                return "1.0";
            }
        }

        public override DateTime DateTime { get; set; }

        [JsonProperty("1")]
        public string ThermalType { get; set; }

        [JsonProperty("2")]
        public string ThermalName { get; set; }

        /// <summary>
        /// The agent matches readings by ThermalName against the previous run and reports one only
        /// when this value differs.
        /// </summary>
        [JsonProperty("3")]
        public long ThermalState { get; set; }

        [JsonProperty("4")]
        public string Source { get; set; }

        public override string ToString()
        {
            return ClassVersion + ", " + DateTime + ", " + ThermalType + ", " + ThermalName + ", " + ThermalState + ", " + Source;
        }

        /// <summary>
        /// DateTime is not compared, so readings of the same sensor with the same value taken at
        /// different times are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ThermalDataClass data = (ThermalDataClass)obj;
            if (ThermalType != data.ThermalType)
            {
                return false;
            }
            if (ThermalName != data.ThermalName)
            {
                return false;
            }
            if (ThermalState != data.ThermalState)
            {
                return false;
            }
            if (Source != data.Source)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mixes the same four fields that Equals compares, so equal readings get equal hashes:
        /// start at 13, then for each field multiply by 7 and add its hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + ThermalType.GetHashCode();
            hash = (hash * 7) + ThermalName.GetHashCode();
            hash = (hash * 7) + ThermalState.GetHashCode();
            hash = (hash * 7) + Source.GetHashCode();
            return hash;
        }

    }
}
