using System;

namespace SydaRo.Utils
{
    public static class CommandLineOptions
    {
        public enum ExecutionModeType
        {
            None,
            DashboardView
        }

        public static ExecutionModeType ExecutionMode { get; private set; }

        /// <summary>/dashboard: opened from the framework's dashboard rather than by a reminder.</summary>
        public static void ParseCommandLine(string[] args)
        {
            ExecutionMode = Array.Exists(args, arg => string.Equals(arg, "/dashboard", StringComparison.OrdinalIgnoreCase))
                ? ExecutionModeType.DashboardView : ExecutionModeType.None;
        }
    }
}
