using System;

namespace IXVEVO.SSF.WebService.DynamicLoading
{
	/// <summary>
	/// The numeric values must match the Windows WinVerifyTrust API exactly. File starts at 1 and
	/// the others follow in order.
	/// </summary>
	internal enum WinTrustDataChoice : uint
	{
		File = 1,
		Catalog,
		Blob,
		Signer,
		Certificate
	}

	/// <summary>
	/// These are bit flags with fixed values, so they can be combined with OR. Do not renumber
	/// them.
	/// </summary>
	[Flags]
	internal enum WinTrustDataProvFlags : uint
	{
		UseIe4TrustFlag = 0x1,
		NoIe4ChainFlag = 0x2,
		NoPolicyUsageFlag = 0x4,
		RevocationCheckNone = 0x00000010,
		RevocationCheckEndCert = 0x00000020,
		RevocationCheckChain = 0x00000040,
		RevocationCheckChainExcludeRoot = 0x00000080,
		SaferFlag = 0x00000100,
		HashOnlyFlag = 0x00000200,
		UseDefaultOsverCheck = 0x00000400,
		LifetimeSigningFlag = 0x00000800,
		CacheOnlyUrlRetrieval = 0x00001000
	}

	internal enum WinTrustDataRevocationChecks : uint
	{
		None = 0x00000000,
		WholeChain = 0x00000001
	}

	internal enum WinTrustDataStateAction : uint
	{
		Ignore = 0x00000000,
		Verify = 0x00000001,
		Close = 0x00000002,
		AutoCache = 0x00000003,
		AutoCacheFlush = 0x00000004
	}

	internal enum WinTrustDataUIChoice : uint
	{
		All = 1,
		None,
		NoBad,
		NoGood
	}

	internal enum WinTrustDataUIContext : uint
	{
		Execute = 0,
		Install
	}

	/// <summary>
	/// These values are the status codes WinVerifyTrust returns. Zero means the signature verified,
	/// and any other value is a failure.
	/// </summary>
	internal enum WinVerifyTrustResult : uint
	{
		Success = 0,
		ProviderUnknown = 0x800B0001,           // Trust provider is not recognized on this system
		ActionUnknown = 0x800B0002,             // Trust provider does not support the specified action
		SubjectFormUnknown = 0x800B0003,        // Trust provider does not support the form specified for the subject
        SubjectNotTrusted = 0x800B0004,        // The subject failed the specified verification action
		ErrorWithWinTrust = 0x800B0100          // Error: see NTE_* codes in Winerror.h
    }
}
