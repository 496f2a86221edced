using System;
using System.Globalization;

namespace BRIVAZA
{
    /// <summary>
    /// The registry keeps warranty dates as yyyyMMdd; the warranty service sends yyyy-MM-dd.
    /// </summary>
    class HPSFDate
    {
        private static readonly string[] FORMATS = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ" };
        private DateTime _date = DateTime.MinValue;

        /// <summary>
        /// DateTime.MinValue when the text is no date.
        /// </summary>
        public static DateTime ConverToDateTime(string text)
        {
            DateTime date;
            return DateTime.TryParseExact(text, FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        public void setDate(string text)
        {
            _date = ConverToDateTime(text);
        }

        public DateTime getDate()
        {
            return _date;
        }

        public bool isValidDate(string text)
        {
            DateTime date;
            return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }

    /// <summary>
    /// The warranty values kept in the registry.
    /// </summary>
    enum WarrantyCategory
    {
        WSD, WED, CED, BOD, HSD, HED, SSD, SED, LastCheck, HPEWS_Status, WSD_Check, WSD_Source
    }
}
