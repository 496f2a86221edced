namespace IXVEVO.Talsatro.TransferInterface
{
    using IXVEVO.Talsatro.TransferInterface.CpsConfig;

    /// <summary>
    /// Properties for the transfer interface
    /// </summary>
    public interface ITransferInterfaceProperties : ICpsProperties
    {
        /// <summary>
        /// Base folder where SmartObject specific files will be persisted from and to the cloud.
        /// </summary>
        string CloudClientBaseFolder { get; }
    }
}
