/*
 * A print queue as the system's device data describe it (names, port, driver, PnP properties),
 * with what the checks measured (ping status, queue status, jobs stuck).
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    internal class PrintQueue
    {
        internal string Category { get; set; }
        internal string CompatibleIds { get; set; }
        internal string DeviceClass { get; set; }
        internal string DeviceClassGuid { get; set; }
        internal string DeviceHasProblem { get; set; }
        internal string DriverDate { get; set; }
        internal string DriverDesc { get; set; }
        internal string DriverInfName { get; set; }
        internal string DriverName { get; set; }
        internal string DriverProvider { get; set; }
        internal string DriverVersion { get; set; }
        internal string DxpModelName { get; set; }
        internal string DxpModelNumber { get; set; }
        internal string InstallState { get; set; }
        internal string IpAddress { get; set; }
        internal string IsNetworkConnected { get; set; }
        internal string Manufacturer { get; set; }
        internal string MatchingDeviceId { get; set; }
        internal string ModelName { get; set; }
        internal string NotWorkingProperly { get; set; }
        internal string Parent { get; set; }
        internal string PortName { get; set; }
        internal string PrinterDriverDirectory { get; set; }
        internal string PrinterOfflineFixPortIPAddress { get; set; }
        internal string PrinterOfflineFixPortName { get; set; }
        internal string QueueContainerId { get; set; }
        internal string QueueCreationTimePortName { get; set; }
        internal string QueueInstanceId { get; set; }
        internal string QueueName { get; set; }
        internal string RoamQueuePortName { get; set; }
        internal string pingStatus { get; set; }
        internal string printQueueStatus { get; set; }
        internal bool IsDefault { get; set; }
        internal bool IsShared { get; set; }
        internal bool IsRoamQueue { get; set; }
        internal int numJobsStuckInQueue { get; set; }

        internal PrintQueue ShallowCopy()
        {
            return (PrintQueue)MemberwiseClone();
        }
    }
}
