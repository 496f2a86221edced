using System;
using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    /// <summary>Sets the system clock (the simulation's saved time while BRIVAZA runs).</summary>
    public static class SetDateTime
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public short Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SYSTEMTIME time);

        public static bool UpdateSystemTime(DateTime localTime)
        {
            DateTime utc = localTime.ToUniversalTime();
            SYSTEMTIME time = new SYSTEMTIME { Year = (short)utc.Year, Month = (short)utc.Month, Day = (short)utc.Day, Hour = (short)utc.Hour, Minute = (short)utc.Minute, Second = (short)utc.Second, Milliseconds = (short)utc.Millisecond };
            return SetSystemTime(ref time);
        }
    }
}
