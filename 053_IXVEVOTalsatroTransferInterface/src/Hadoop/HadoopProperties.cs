namespace IXVEVO.Talsatro.TransferInterface.Hadoop
{
    using IXVEVO.Talsatro.TransferInterface.CpsConfig;

    /// <summary>
    /// Properties for hadoop integration
    /// </summary>
    public interface HadoopProperties : ITransferInterfaceProperties
    {
        /// <summary>
        /// Gets a value indicating the user to be used for Hadoop Distributed File System operations
        /// </summary>
        string HdfsUser { get; }

        /// <summary>
        /// Gets a value indicating the endpoint for the Hadoop Distribute File System API
        /// </summary>
        string HdfsEndpoint { get; }

        /// <summary>
        /// Gets a value indicating whether or not to use a single node
        /// </summary>
        bool HdfsSingleNode { get; }
    }
}
