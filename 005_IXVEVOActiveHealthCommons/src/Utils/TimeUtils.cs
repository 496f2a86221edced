/*
 * Provides three time helpers: the current Unix time in whole seconds, a manufacture date worked
 * out from a serial number, and exact parsing of date strings against a set of formats.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;
using IXVEVO.ActiveHealth.Commons.Objects;
using Microsoft.Win32;
using SystemInfo = IXVEVO.ActiveHealth.Commons.Objects.SystemInfo;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class TimeUtils
    {
        public static long UtcNowTimestamp()
        {
            // The cast truncates fractional seconds toward zero. The epoch DateTime has
            // Unspecified kind, and subtracting it ignores the kind.
            return (long)((DateTime.UtcNow - new DateTime(1970, 1, 1))).TotalSeconds;
        }

        // find a date time corresponding to the week of the year of the serial number
        public static DateTime? DecodeManufactureDateTimeFromSerialNumber(string serialNumber)
        {
            // The fourth character must be a digit taken as the year's last digit, and the fifth
            // and sixth a two-digit week number. Anything shorter than seven characters fails to
            // match.
            var rx = new Regex(".{3}(\\d)(\\d\\d).+");
            var mo = rx.Match(serialNumber);

            if (mo.Success)
            {
                var decadeOfTheYear = Int32.Parse(mo.Groups[1].ToString());
                var weekOfTheYear = Int32.Parse(mo.Groups[2].ToString());

                // Weeks above 52 are rejected, but week 00 is accepted and leads to a date one
                // week before week 1.
                if (weekOfTheYear > 52)
                {
                    return null;
                }

                var now = DateTime.UtcNow;
                var currentDecadeOfTheYear = (int)Math.Floor(now.Year / 10.0);
                // The code takes the current decade plus the digit, and steps back a decade if
                // that lands in the future. In a year ending in 5, digit 4 maps to this decade's
                // year ending in 4, while digit 7 maps to the previous decade's year ending in 7.
                var year = ((currentDecadeOfTheYear - ((currentDecadeOfTheYear * 10 + decadeOfTheYear > now.Year) ? 1 : 0)) * 10) + decadeOfTheYear;

                var calendar = new DateTime(year, 1, 1);
                // If January 1 is a Thursday, stepping back one day makes week 1 start on the
                // preceding Wednesday. Otherwise the loop moves forward to the first Wednesday on
                // or after January 1.
                if (calendar.DayOfWeek == DayOfWeek.Thursday)
                {
                    calendar = calendar.AddDays(-1);
                }

                while (calendar.DayOfWeek != DayOfWeek.Wednesday)
                {
                    calendar = calendar.AddDays(1);
                }

                // Each week adds 7 days to that first Wednesday, so week 12 lands 77 days later.
                calendar = calendar.AddDays((weekOfTheYear - 1) * 7);
                return calendar;
            }
            else
            {
                EventLogUtils.WriteEntryInEvents("Invalid SerialNumber for manufacture date",
                    EventLogEntryType.Warning, WindowsEventCodes.ManufactureDate);
            }
            return null;
        }

        public static DateTime ParseDateTime(String dateTime, String[] dateFormats)
        {
            // Dots are removed before parsing (for example "p.m." becomes "pm"), so the formats
            // must be written without dots. Input that matches no format throws FormatException.
            return DateTime.ParseExact(dateTime.Replace(".", ""), dateFormats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal);
        }

    }
}
