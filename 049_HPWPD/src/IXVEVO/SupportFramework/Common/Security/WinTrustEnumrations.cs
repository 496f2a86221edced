namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Values are passed unchanged to the native trust call, so the uint underlying type and exact
    /// numbers must match what Windows expects.
    /// </summary>
    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }
    internal enum WinTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        /// <summary>
        /// After a Verify call, a second call with Close releases the state data that Verify kept
        /// open.
        /// </summary>
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    internal enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }

    internal enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1
    }

    /// <summary>
    /// Non-zero codes are HRESULT failures, so compare against Success rather than testing for a
    /// positive value.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        Success = (0),
        ProviderUnknown = (0x800B0001),           // Trust provider is not recognized on this system
        ActionUnknown = (0x800B0002),           // Trust provider does not support the specified action
        SubjectFormUnknown = (0x800B0003),           // Trust provider does not support the form specified for the subject
        SubjectNotTrusted = (0x800B0004),           // Subject failed the specified verification action
        ErrorWithWinTrust = (0x800B0100),
    }

}
