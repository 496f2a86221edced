using System;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    /// <summary>
    /// Decodes the two-character manufacture code of a CT label: the last digit of the year, then
    /// the month as one base-36 character (1-9, A-C). The year lands in the current decade unless
    /// that is in the future, as in TimeUtils. A code that does not decode gives 3 January 2000,
    /// the date that an invalid label gets.
    /// </summary>
    public static class ManufactureDateUtils
    {
        public static DateTime GetDateTimeForManufactureWeekCode(string code)
        {
            const string MONTHS = "123456789ABC";
            if (code == null || code.Length != 2 || !char.IsDigit(code[0]) || MONTHS.IndexOf(char.ToUpperInvariant(code[1])) < 0)
                return new DateTime(2000, 1, 3);
            int digit = code[0] - '0';
            int month = MONTHS.IndexOf(char.ToUpperInvariant(code[1])) + 1;
            int year = DateTime.UtcNow.Year / 10 * 10 + digit;
            if (new DateTime(year, month, 1) > DateTime.UtcNow)
                year -= 10;
            return new DateTime(year, month, 1);
        }
    }
}
