/*
 * The print/scan doctor's enumerations: its tests and their requests, diagnose and fix outcomes,
 * the problems it detects and the actions it takes, and the printer and service states it reads.
 */
namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>What a caller asks the doctor to run: a test, to diagnose or to fix, on a print queue.</summary>
    public class PsdrTestRequest
    {
        public TestId Id { get; set; }
        public RequestType Type { get; set; }
        public string SerialNumber { get; set; }
        public string PrintQueueName { get; set; }
    }

    public enum TestId
    {
        /// <summary>The printer checks that run on their own: offline printer, jobs stuck in the queue.</summary>
        SingleAutoRunTest
    }

    public enum RequestType
    {
        Diagnose,
        Fix
    }

    public enum DiagnoseResult
    {
        NotStarted,
        Healthy,
        NoProblemFound,
        Unhealthy,
        Failed
    }

    public enum FixResult
    {
        NotStarted,
        Success,
        Failed
    }

    public enum FixActionStatus
    {
        Success,
        Failed
    }

    public enum DetectedProblemId
    {
        PortMismatchDetected,
        UsePrinterOfflineChecked,
        PrinterStateOffline,
        GroupKeyFailure,
        PrinterConnectionProblem,
        JobsStuckInPrintQueue
    }

    public enum FixActionId
    {
        NoAction,
        AssignMatchingPrinterPort,
        UncheckUsePrinterOffline,
        AddIPV6ToNDPTablePermanently,
        CheckDeviceOnline,
        CreateTcpIpPort,
        AssignNewPrinterPort,
        PingDevice,
        ClearAllPrintJobs
    }

    /// <summary>The spooler's queue status bits (PRINTER_STATUS_*) that the checks read.</summary>
    public enum PrinterQueueStatus
    {
        Offline = 0x80
    }

    /// <summary>The spooler's queue attribute bits (PRINTER_ATTRIBUTE_*).</summary>
    public enum PrinterAttribute
    {
        UsePrinterOffline = 0x400
    }

    /// <summary>A printer's own status, as its status table names it.</summary>
    public enum PrinterStatus
    {
        unknown,
        ready,
        inPowerSave,
        deviceInteraction,
        processing,
        shuttingDown,
        cancelJob,
        mediaDryTimeWait,
        closeDoorOrCover,
        trayEmptyOrOpen,
        trayEmpty,
        unexpectedTypeInTray,
        BBCMediaDuplexNotSupported,
        mediaTooShortToAutoDuplex,
        jamInPrinter,
        carriageJam,
        cartridgeFailure,
        outputBinFull,
        unexpectedSizeInTray,
        cartridgeInWrongOrder,
        cartridgeEmpty,
        inkTooLowToPrime,
        inkSystemFailed,
        insertOrCloseTray,
        badDuplexerConnection,
        outputBinClosed,
        nonHPSupplyDetected,
        sizeMismatchInTray,
        pickMotorStalled,
        initializing,
        mediaUpsideDown,
        massStorageFilesFound,
        inputTrayFailedToDisengage,
        inputTrayFailedToEngage,
        printFailure,
        calibrating,
        cartridgeAltered,
        cartridgeCounterfeit,
        cartridgeCounterfeitQuestion,
        cartridgeExpired,
        cartridgeMissing,
        cartridgeMissingOrJam,
        cartridgeRefilled,
        cartridgeVeryLow,
        cartridgeLow,
        connectingToWeb,
        copying,
        copyJobError,
        downloadingFromWeb,
        failedPrintHead,
        faxBusy,
        faxConnecting,
        faxDialing,
        faxProcessing,
        genuineHP,
        incompatibleConsumable,
        incompatiblePrintHead,
        incorrectCartridge,
        missingPrintHead,
        misprint,
        replaceCartridgeOut,
        singleCartridgeMode,
        unsupportedCartridge,
        upgrading,
        usedConsumable,
        scannerAdfDoorOpen,
        scannerAdfEmpty,
        scannerAdfJam,
        supplyForwardIncompatible,
        calibrationRequired,
        leftDoorOpen,
        antiTheftEnabledSupplyDetected,
        printerError,
        scannerError,
        defectiveMemory,
        insufficientMemory,
        memoryCardError,
        memoryCardPhotosNotFound,
        upgradeFailed,
        faxBlocking,
        faxSendError,
        faxT30CommError,
        faxErrorStorageFull,
        faxReceiveError,
        scannerAdfMispick,
        tonerSealInPlace,
        rearShippingMaterialInPlace,
        scanToDestinationNotSet,
        printerMispick,
        installFuser,
        replacePickRoller
    }

    public enum StatusSeverity
    {
        unknown,
        Info,
        Warning,
        StrictWarning,
        Error
    }

    public enum DeviceConnectionType
    {
        Unknown,
        Network,
        Usb
    }

    public enum PsdrServiceStatus
    {
        Unknown,
        NotInstalled,
        Stopped,
        RunningInElevatedMode
    }

    public enum UacResponse
    {
        NotAnswered,
        Accepted,
        Declined
    }

    public enum PsdrInstallResult
    {
        Success,
        ExistingWithSameIp,
        DeviceNotFound,
        Error
    }

    public enum PsdrUpdateDriverResult
    {
        Success,
        NotFound,
        Error
    }

}

namespace Ixvevo.PrintScanDoctor
{
    public enum SoftwarePackageType
    {
        Unknown,
        FullSoftware,
        BasicDriver,
        V4DriverOnly
    }
}
