namespace MitaLia
{
    public class Enums
    {
        /// <summary>How the program was started: by the user, or by a scheduled or background task (the command line's mode letter).</summary>
        public enum ScanType
        {
            WindowsUpdate,
            Manual,
            Weekly,
            Background,
            BackgroundAll,
            PendingValidate,
            DailyBackground
        }

        public enum AutoScanStep
        {
            Scan,
            Install,
            Complete
        }

        public enum DaiyScanResult
        {
            NoNeed,
            Succeed,
            NoInternet
        }

        public enum ActionType
        {
            Software,
            Driver
        }
    }
}
