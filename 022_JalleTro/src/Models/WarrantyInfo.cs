using System;
using System.Globalization;

namespace JalleTro.Models
{
    /// <summary>The warranty dates as the framework stores them, yyyyMMdd, e.g. "20190315".</summary>
    public static class WarrantyInfo
    {
        public static bool IsValidWSDStr(string wsd)
        {
            DateTime date;
            return wsd != null && wsd.Length == 8 && DateTime.TryParseExact(wsd, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>Throws a FormatException for any other form.</summary>
        public static DateTime ConvertDtStrToDate(string date)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
