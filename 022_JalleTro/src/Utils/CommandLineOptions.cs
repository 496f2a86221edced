using System;

namespace JalleTro.Utils
{
    /// <summary>
    /// The run's mode from its arguments: /install after the framework installed or updated the
    /// reminder, /show when its scheduled task starts it.
    /// </summary>
    public static class CommandLineOptions
    {
        public enum ExecutionModeType
        {
            None,
            InstallActivate,
            OnSchedule
        }

        public static ExecutionModeType ExecutionMode { get; private set; }

        public static void ParseCommandLine(string[] args)
        {
            ExecutionMode = ExecutionModeType.None;
            foreach (string arg in args)
            {
                if (string.Equals(arg, "/install", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.InstallActivate;
                }
                else if (string.Equals(arg, "/show", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.OnSchedule;
                }
            }
        }
    }
}
