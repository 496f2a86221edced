/*
 * Holds one battery capacity reading for display and derives a default cycle figure from the
 * manufacturer text.
 */
namespace IXVEVO.ActiveHealth.Agents.Battery.UI
{
    public class BatteryCapacity
    {
        public int Percentage { get; set; }
        public int Time { get; set; }
        public string TimePeriod { get; set; }
        public int CycleCount { get; set; }
        public int OriginalCapacity { get; set; }
        public int CurrentCapacity { get; set; }
        public int DefaultBatteryCycles { get; set; }

        /// <summary>
        /// DefaultBatteryCycles is not part of this text.
        /// </summary>
        public override string ToString()
        {
            return "{" +
                "Percentage:" + Percentage + "; " +
                "Time:" + Time + "; " +
                "TimePeriod:" + TimePeriod + "; " +
                "CycleCount:" + CycleCount + "; " +
                "OriginalCapacity:" + OriginalCapacity + "; " +
                "CurrentCapacity:" + CurrentCapacity + ";" +
            "}";
        }

        /// <summary>
        /// Returns 1000 only when the trimmed text is exactly six characters and starts with 3 or
        /// 8, otherwise 300; for example, " 812345 " gives 1000 while "712345" or "81234" give 300.
        /// A null argument throws at Trim.
        /// </summary>
        public static int ParseDefaultBatteryCycles(string manufacturer)
        {
            // battery test does not return manufacturer date, it is embedded in assembly label, mfg6
            if (manufacturer.Trim().Length == 6)
                if (manufacturer.Trim().Substring(0, 1).Equals("3") || manufacturer.Trim().Substring(0, 1).Equals("8"))
                        return 1000;
            return 300;
        }
    }
}
