/*
 * Holds one battery reading built by the battery agent, serialized to JSON under short numeric
 * property names. Equality and hashing cover every reading field plus Detected, TestResult and
 * TestVersion, but not DateTime, so two readings taken at different times with identical values
 * compare equal.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.Battery
{
    [DataClassKey("7.2")]
    public class BatteryDataClass : DataClass, IDetectable
    {
        /// <summary>
        /// Returns SerialNumber, so a record whose serial node was absent in the test output has a
        /// null ID.
        /// </summary>
        public string ID
        {
            get { return this.SerialNumber; }
        }

        public override string ClassVersion
        {
            get { return "1.2"; }
        }

        /// <summary>
        /// Carries no JsonProperty name here and takes no part in Equals or GetHashCode.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The agent sets this to "detected" on each freshly parsed reading and refreshes the
        /// timestamp of returned entries whose value is "missing".
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }

        [JsonProperty("3")]
        public int SystemSupported { get; set; }

        [JsonProperty("4")]
        public int InstalledCount { get; set; }

        /// <summary>
        /// Holds "primary" or "secondary", derived by the agent from result field 5.
        /// </summary>
        [JsonProperty("5")]
        public string BatteryInstance { get; set; }

        /// <summary>
        /// Raw result code text, kept as a string so a missing or non-numeric code is stored
        /// exactly as read.
        /// </summary>
        [JsonProperty("6")]
        public string TestResult { get; set; }

        [JsonProperty("7")]
        public string TestVersion { get; set; }

        [JsonProperty("8")]
        public int DesignCapacity { get; set; }

        [JsonProperty("9")]
        public int FullChargeCapacity { get; set; }

        [JsonProperty("10")]
        public int RemainingCapacity { get; set; }

        [JsonProperty("11")]
        public int MaxError { get; set; }

        [JsonProperty("12")]
        public int CycleCount { get; set; }

        [JsonProperty("13")]
        public int Temperature { get; set; }

        [JsonProperty("14")]
        public int Voltage { get; set; }

        [JsonProperty("15")]
        public int Current { get; set; }

        [JsonProperty("16")]
        public int DesignVoltage { get; set; }

        [JsonProperty("17")]
        public int StatusRegister { get; set; }

        [JsonProperty("18")]
        public int CellVoltage1 { get; set; }

        [JsonProperty("19")]
        public int CellVoltage2 { get; set; }

        [JsonProperty("20")]
        public int CellVoltage3 { get; set; }

        [JsonProperty("21")]
        public int CellVoltage4 { get; set; }

        [JsonProperty("22")]
        public string SerialNumber { get; set; }

        [JsonProperty("23")]
        public string Manufacturer { get; set; }

        [JsonProperty("24")]
        public string CTNumber { get; set; }

        /// <summary>
        /// Returns false at the first differing field. An exact type match is required, so an
        /// instance of a derived class never equals a plain BatteryDataClass. String fields use ==,
        /// which compares ordinally and treats two nulls as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            var cObj = (BatteryDataClass)obj;

            if (Detected != cObj.Detected) { return false; }
            if (DesignCapacity != cObj.DesignCapacity) { return false; }
            if (FullChargeCapacity != cObj.FullChargeCapacity) { return false; }
            if (InstalledCount != cObj.InstalledCount) { return false; }
            if (BatteryInstance != cObj.BatteryInstance) { return false; }
            if (MaxError != cObj.MaxError) { return false; }
            if (RemainingCapacity != cObj.RemainingCapacity) { return false; }
            if (SystemSupported != cObj.SystemSupported) { return false; }
            if (TestResult != cObj.TestResult) { return false; }
            if (TestVersion != cObj.TestVersion) { return false; }
            if (CycleCount != cObj.CycleCount) { return false; }
            if (Temperature != cObj.Temperature) { return false; }
            if (Voltage != cObj.Voltage) { return false; }
            if (Current != cObj.Current) { return false; }
            if (DesignVoltage != cObj.DesignVoltage) { return false; }
            if (StatusRegister != cObj.StatusRegister) { return false; }
            if (CellVoltage1 != cObj.CellVoltage1) { return false; }
            if (CellVoltage2 != cObj.CellVoltage2) { return false; }
            if (CellVoltage3 != cObj.CellVoltage3) { return false; }
            if (CellVoltage4 != cObj.CellVoltage4) { return false; }
            if (SerialNumber != cObj.SerialNumber) { return false; }
            if (Manufacturer != cObj.Manufacturer) { return false; }
            if (CTNumber != cObj.CTNumber) { return false; }

            return true;
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal objects hash alike. Starting from 13, each step
        /// multiplies the running value by 7 and adds the next field's hash: for example 13 * 7 =
        /// 91, plus the hash of BatteryInstance, gives the value carried into the CellVoltage1
        /// step. The field order here differs from Equals, which does not affect the result of
        /// either method.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + this.BatteryInstance.GetHashCode();
            hash = (hash * 7) + this.CellVoltage1.GetHashCode();
            hash = (hash * 7) + this.CellVoltage2.GetHashCode();
            hash = (hash * 7) + this.CellVoltage3.GetHashCode();
            hash = (hash * 7) + this.CellVoltage4.GetHashCode();
            hash = (hash * 7) + this.CTNumber.GetHashCode();
            hash = (hash * 7) + this.Current.GetHashCode();
            hash = (hash * 7) + this.CycleCount.GetHashCode();
            hash = (hash * 7) + this.DesignCapacity.GetHashCode();
            hash = (hash * 7) + this.DesignVoltage.GetHashCode();
            hash = (hash * 7) + this.Detected.GetHashCode();
            hash = (hash * 7) + this.FullChargeCapacity.GetHashCode();
            hash = (hash * 7) + this.InstalledCount.GetHashCode();
            hash = (hash * 7) + this.Manufacturer.GetHashCode();
            hash = (hash * 7) + this.MaxError.GetHashCode();
            hash = (hash * 7) + this.RemainingCapacity.GetHashCode();
            hash = (hash * 7) + this.SerialNumber.GetHashCode();
            hash = (hash * 7) + this.StatusRegister.GetHashCode();
            hash = (hash * 7) + this.SystemSupported.GetHashCode();
            hash = (hash * 7) + this.Temperature.GetHashCode();
            hash = (hash * 7) + this.TestResult.GetHashCode();
            hash = (hash * 7) + this.TestVersion.GetHashCode();
            hash = (hash * 7) + this.Voltage.GetHashCode();
            return hash;
        }
    }
}
