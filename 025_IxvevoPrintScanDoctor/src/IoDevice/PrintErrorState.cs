namespace Ixvevo.PrintScanDoctor.IoDevice.Enums.Windows
{
    /// <summary>The Windows spooler's printer status bits (PRINTER_STATUS_*) that the doctor reads.</summary>
    public enum PrintErrorState
    {
        WINSPOOL_PRINTER_QUEUE_ERROR = 0x2,
        WINSPOOL_PRINTER_PAPER_JAMMED = 0x8,
        WINSPOOL_PRINTER_PAPER_PROBLEM = 0x40,
        WINSPOOL_PRINTER_OFFLINE = 0x80,
        WINSPOOL_PRINTER_STATUS_BUSY = 0x200,
        WINSPOOL_PRINTER_NOT_AVAILABLE = 0x1000,
        WINSPOOL_PRINTER_STATUS_PROCESSING = 0x4000,
        WINSPOOL_PRINTER_STATUS_INITIALIZING = 0x8000,
        WINSPOOL_PRINTER_STATUS_WARMING_UP = 0x10000,
        WINSPOOL_PRINTER_DOOR_OPEN = 0x400000
    }
}
