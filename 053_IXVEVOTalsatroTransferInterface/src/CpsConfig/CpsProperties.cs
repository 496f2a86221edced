namespace IXVEVO.Talsatro.TransferInterface.CpsConfig
{
    /// <summary>
    /// The cps properties requested to be implemented by code
    /// </summary>
    public interface ICpsProperties
    {
        /// <summary>
        /// Gets the application name
        /// </summary>
        string CpsApplicationName { get; }

        /// <summary>
        /// Gets the application version
        /// </summary>
        string CpsApplicationVersion { get; }

        /// <summary>
        /// Gets root file serialized files are to be generated in.
        /// </summary>
        string CpsBaseFolder { get; }

        /// <summary>
        /// Gets a value indicating whether to operate independent of the configuration peer engine
        /// </summary>
        bool CpsForceCached { get; }

        /// <summary>
        /// Gets a value indicating whether to use the ITG configuration peer engine
        /// </summary>
        bool CpsItgEnvironment { get; }
    }
}
