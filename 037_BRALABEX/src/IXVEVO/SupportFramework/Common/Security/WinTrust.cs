/*
 * Checks whether a file carries a valid embedded code signature from an accepted publisher.
 * VerifyEmbeddedSignature copies a WinTrustFileInfo into a WinTrustData block and asks
 * wintrust.dll's WinVerifyTrust to validate the file; it returns true only on Success.
 * VerifyHPSignature and VerifySignature run under one shared lock and hold a read-shared stream on
 * the file. They require that trust check to pass, then read the signer certificate and pass it to
 * IsAcceptedPublisher, which splits the subject into RDNs and matches them through HasRdn. The two
 * public checks differ in whether one extra publisher pair is accepted, and any exception inside
 * them yields false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.WebService.DynamicLoading;
using IXVEVO.SSF.Common;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Marshaled by reference to WinVerifyTrust with sequential layout, so the order and types of
    /// these fields are the native structure's layout and must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData
    {
        /// <summary>
        /// Computed from this class's own marshaled size, so it stays correct if the layout
        /// changes.
        /// </summary>
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustData));
        private IntPtr PolicyCallbackData = IntPtr.Zero;
        private IntPtr SIPClientData = IntPtr.Zero;
        /// <summary>
        /// No UI and no revocation checks, so verification never prompts the user and does not go
        /// online for revocation data.
        /// </summary>
        private WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
        private WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
        private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
        /// <summary>
        /// Owned by this instance: allocated in the constructor and freed only by Dispose.
        /// </summary>
        private IntPtr FileInfoPtr;
        /// <summary>
        /// Ignore means WinVerifyTrust keeps no state handle, so no second close call is needed.
        /// </summary>
        private WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
        private IntPtr StateData = IntPtr.Zero;
        private String URLReference = null;
        private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckNone;
        private WinTrustDataUIContext UIContext = WinTrustDataUIContext.Execute;
        public WinTrustData(WinTrustFileInfo _fileInfo)
        {
            WinTrustFileInfo wtfiData = _fileInfo;
            // The file info is copied into unmanaged memory because the native structure holds a
            // pointer to it, not the struct itself.
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // false because the block is freshly allocated and holds no earlier structure to
            // release.
            Marshal.StructureToPtr(wtfiData, FileInfoPtr, false);
        }

        public void Dispose()
        {
            if (FileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(FileInfoPtr);
                // Zeroing the pointer makes a second Dispose call a no-op instead of a double
                // free.
                FileInfoPtr = IntPtr.Zero;
            }
        }
    }

    public sealed class WinTrust
    {
        /// <summary>
        /// -1 is passed as the window handle, so no real parent window is supplied for the trust
        /// call.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        public static bool VerifyEmbeddedSignature(string fileName)
        {
            WinTrustFileInfo _fileInfo = default(WinTrustFileInfo);
            // Both locals start as null so the finally block can tell which objects were actually
            // created if a constructor throws.
            WinTrustData _trustData = default(WinTrustData);
            try
            {
                _fileInfo = new WinTrustFileInfo(fileName);
                _trustData = new WinTrustData(_fileInfo);
                Guid guidAction = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
                WinVerifyTrustResult retVal = WinVerifyTrust(WinTrust.INVALID_HANDLE_VALUE, guidAction, _trustData);
                // Any result other than Success, including every trust failure code, is reported
                // as unsigned.
                bool blnRet = (retVal == WinVerifyTrustResult.Success);
                if (blnRet == false)
                {
                    // The file name is placed into the format string, and the result code is
                    // appended as text.
                    if(DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("file {0} is not signed, error code: " + retVal.ToString(), fileName), DebugLog.IndentType.None);
                }
                return blnRet;

            }
            finally
            {
                if (null != _fileInfo)
                {
                    _fileInfo.Dispose();
                }
                // WinTrustData frees its unmanaged copy of the file info here; the two objects are
                // disposed separately.
                if (null != _trustData)
                {
                    _trustData.Dispose();
                }
            }
        }

        private WinTrust()
        {
        }

        /// <summary>
        /// Values come from Decode with UseNewLines, which puts each RDN on its own line as
        /// "attr=value", and DoNotUseQuotes, which keeps values unquoted for text comparison.
        /// Because &amp;&amp; binds tighter than ||, four alternatives are accepted. The first
        /// publisher matches on either an O or a CN that starts with its text. The next two need
        /// both O and CN to equal the same text exactly. The last applies only when
        /// includeMicrosoft is true.
        /// </summary>
        private static bool IsAcceptedPublisher(X509Certificate cert, bool includeMicrosoft)
        {
            string[] rdns = new X509Certificate2(cert).SubjectName
                .Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return HasRdn(rdns, "O", "velvito-calmelix", true) || HasRdn(rdns, "CN", "velvito calmelix", true)
                || HasRdn(rdns, "O", "hp inc.", false) && HasRdn(rdns, "CN", "hp inc.", false)
                || HasRdn(rdns, "O", "hp inc", false) && HasRdn(rdns, "CN", "hp inc", false)
                || includeMicrosoft && HasRdn(rdns, "O", "microsoft corporation", false) && HasRdn(rdns, "CN", "microsoft corporation", false);
        }

        /// <summary>
        /// Scans every RDN for the given attribute, case-insensitively. Example: "O = Some Org"
        /// gives idx 2, attribute "O" and value "Some Org" after trimming. With prefix true, "Some"
        /// also matches; with prefix false only the whole value does. Lines without '=' or starting
        /// with '=' are skipped.
        /// </summary>
        private static bool HasRdn(string[] rdns, string attribute, string value, bool prefix)
        {
            foreach (string rdn in rdns)
            {
                int idx = rdn.IndexOf('=');
                if (idx <= 0 || !string.Equals(rdn.Substring(0, idx).Trim(), attribute, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string rdnValue = rdn.Substring(idx + 1).Trim();
                if (prefix ? rdnValue.StartsWith(value, StringComparison.OrdinalIgnoreCase) : string.Equals(rdnValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One lock shared by both public checks, so at most one signature verification runs at a
        /// time in this process.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Verify if the test file has a valid signature.
        /// </summary>
        /// <param name="fileName">The executable file name which need to be checked.</param>
        /// <returns>True: validate successful;False:validate failure. </returns>
        public static bool VerifyHPSignature(string fileName)
        {
            // the ticket that used to lock the filestream in the later steps.
            lock (_locker)
            {
                FileStream stream = null;
                try
                {
                    // if the test file exists.
                    if (File.Exists(fileName))
                    {
                        // Opening with FileShare.Read lets others read the file but not open it
                        // for writing while the trust check and certificate read run; a missing
                        // file leaves stream null and the checks still run.
                        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    // verify the file's signature status by windows API.
                    if (VerifyEmbeddedSignature(fileName) == false)
                    {
						if (DebugLog.IsDebug) DebugLog.LogDebugMessage("VerifyEmbeddedSignature false", DebugLog.IndentType.None);
                        return false;
                    }

                    // the certificate includes IXVEVO information.
                    X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);

                    string sCert = cert.Subject;
					// cert.Subject is only logged; acceptance is decided from the decoded subject
					// name.
					if (DebugLog.IsDebug) DebugLog.LogDebugMessage("sCert: " + sCert, DebugLog.IndentType.None); 
					// false excludes the last publisher pair, so only the other three alternatives
					// are accepted here.
					if (IsAcceptedPublisher(cert, false))
                    {
                        return true;
                    }
                    return false;
                }
                catch (System.Security.Cryptography.CryptographicException cry_ex)
                {
					// Thrown, for example, when CreateFromSignedFile finds no certificate; every
					// exception path ends in false rather than propagating.
					if (DebugLog.IsDebug) DebugLog.LogDebugMessage("VerifyHPSignature CryptographicException: " + cry_ex.Message, DebugLog.IndentType.None);
                    return false;
                }
                catch (Exception ex)
                {
					if (DebugLog.IsDebug) DebugLog.LogDebugMessage("VerifyHPSignature exception: " + ex.Message, DebugLog.IndentType.None);
                    return false;
                }
                finally
                {
                    if (stream != null)
                    {
                        // Closing in finally releases the share lock on every path, including
                        // early returns and exceptions.
                        stream.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Verify if the file has a valid signature (NOT only IXVEVO signature is acceptable).
        /// </summary>
        /// <param name="fileName">The executable file name which need to be checked.</param>
        /// <returns>True: validate successful;False:validate failure. </returns>
        public static bool VerifySignature(string fileName)
        {
            // the ticket that used to lock the filestream in the later steps.
            lock (_locker)
            {
                FileStream stream = null;
                try
                {
                    // if the test file exists.
                    if (File.Exists(fileName))
                    {
                        // Same read-shared hold as in VerifyHPSignature, kept until the finally
                        // block.
                        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    // verify the file's signature status by windows API.
                    if (VerifyEmbeddedSignature(fileName) == false)
                    {
                        return false;
                    }

                    // the certificate includes IXVEVO or Microsoft information.
                    X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);

                    string sCert = cert.Subject;
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("sCert: " + sCert, DebugLog.IndentType.None);
                    // true also accepts the last publisher pair, in addition to the three accepted
                    // by VerifyHPSignature.
                    if (IsAcceptedPublisher(cert, true))
                    {
                        return true;
                    }
                    return false;
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return false;
                }
                catch
                {
                    // The bare catch also traps exceptions that do not derive from Exception, so
                    // callers only ever see false.
                    return false;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }    
                }
            }
        }
    }

}
