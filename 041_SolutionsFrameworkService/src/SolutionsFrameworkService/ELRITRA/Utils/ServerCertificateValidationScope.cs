/*
 * Scopes a server certificate check to one request object: construction appends a callback to the
 * process-wide ServicePointManager validation delegate, and Dispose removes it again. The appended
 * callback sends checks whose sender is that request to ValidateSSLCertificate and hands every
 * other sender to the callback that was installed before. ValidateSSLCertificate rejects policy
 * and chain errors, then accepts a certificate only if its subject contains one of four fixed
 * substrings, unless the subject check was switched off.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SSF.Common;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    public class ServerCertificateValidationScope : IDisposable
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, so Dispose then subtracts null,
        /// which leaves the global delegate unchanged.
        /// </summary>
        private readonly RemoteCertificateValidationCallback _callback;
        private bool _ignoreCertSubjectCheck;

        public ServerCertificateValidationScope()
        {
        } // constructor

        public ServerCertificateValidationScope(object request, bool ignoreCertSubjectCheck = false)
        {
            _ignoreCertSubjectCheck = ignoreCertSubjectCheck;
            // Captured before registering, so non-matching senders get the earlier behaviour, or
            // plain "no policy errors" when nothing was installed.
            var previous = System.Net.ServicePointManager.ServerCertificateValidationCallback;
            // Matching uses reference equality, so only the exact request object passed in reaches
            // ValidateSSLCertificate.
            _callback = (sender, certificate, chain, errors) =>
                sender == request ? ValidateSSLCertificate(sender, certificate, chain, errors)
                    : previous?.Invoke(sender, certificate, chain, errors) ?? errors == SslPolicyErrors.None;
            // A multicast delegate returns the result of its last invocation, and this callback is
            // appended last, so its answer decides.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback + _callback;
        } // constructor

        public void Dispose()
        {
            if (System.Net.ServicePointManager.ServerCertificateValidationCallback != null)
            {
                // Removes only this instance's callback, leaving any others registered in the
                // meantime in place.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback - _callback;
            }
        } // method

        public bool ValidateSSLCertificate(object sender,
                                           System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                           X509Chain chain,
                                           SslPolicyErrors sslPolicyErrors)
        {
            var result = false;
            try
            {
                // Combined flags, such as chain errors together with a name mismatch, fail the
                // equality test below and take the rejecting else branch.
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                    {
                        // A null chain or status list skips straight to the subject check.
                        if (chain != null && chain.ChainStatus != null)
                        {
                            foreach (X509ChainStatus status in chain.ChainStatus)
                            {
                                // The self-signed case is only logged differently; any status
                                // other than NoError rejects, so a chain passes only if every
                                // status is NoError.
                                if (certificate.Subject == certificate.Issuer &&
                                    status.Status == X509ChainStatusFlags.UntrustedRoot)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("self-signed certificate with untrusted root found, reject it");
                                    } // if

                                    return false;
                                }
                                else if (status.Status != X509ChainStatusFlags.NoError)
                                {
                                    // this is to log the reason why the connection check failed
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("There're other ssl errors: " + status.StatusInformation);
                                    } // if

                                    return false;
                                } // else if
                            } // foreach
                        } // if
                    }
                    else
                    {
                        // log the policy errors info
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("There're other ssl policy errors: " + sslPolicyErrors);
                        } // if
                        return false;
                    } // else
                } // if

                // Set by the constructor; skips just the subject match, not the error checks
                // above.
                if (_ignoreCertSubjectCheck)
                {
                    return true;
                }
                
                var cert = new X509Certificate2(certificate);
                var shortName = cert.Subject;
                // The match is case-insensitive on the whole Subject string, so a listed substring
                // anywhere in any field of the subject is accepted.
                if (shortName.ToLowerInvariant().Contains("examplevendor corporation") ||
                    shortName.ToLowerInvariant().Contains("examplevendor ltd") ||
                    shortName.ToLowerInvariant().Contains(".examplevendor-corp.example") ||
                    shortName.ToLowerInvariant().Contains(".examplevendor.example"))
                {
                    result = true;
                } // if
            }
            catch (Exception ex)
            {
                // Any exception leaves result false, so failures reject the certificate.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in ValidateSSLCertificate: " + ex.Message);
                    DebugLog.LogDebugMessage("Stacktrace: " + ex.StackTrace);
                } // if
            }

            return result;
        } // method
    } // class
} // namespace
