namespace ObvoFen.Models
{
    public enum EPrinterStatus
    {
        NotDetected,
        Online,
        Offline
    }

    public enum EAutoFirmwareUpdateStatus
    {
        NotDetected,
        Enabled,
        Disabled
    }

    public enum EAutoFirmwareStatusChangedResult
    {
        Success,
        Error
    }

    public enum EPrinterDriverStatus
    {
        NotDetected,
        Updated,
        NotUpdated
    }

    public enum EWindowsUpdateStatus
    {
        NotDetected,
        Updated,
        NotUpdated
    }
}
