namespace BRALABEX.Utils
{
    /// <summary>One error entry of the event XML log, as written to the event log.</summary>
    public class EventLogData
    {
        public string Code { get; set; }
        public string UniversalTestStartTime { get; set; }
        public string UniversalTestStopTime { get; set; }
        public string ExecutionTime { get; set; }
    }
}
