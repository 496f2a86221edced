/*
 * Installs a process-wide server certificate check for the lifetime of a using block. The
 * constructor that takes a request chains a callback onto
 * ServicePointManager.ServerCertificateValidationCallback, and Dispose removes it. For the
 * matching request, or for every request when the argument is null, ValidateSSLCertificate
 * decides. Other senders go to the callback that was in place before, or pass only with no policy
 * errors.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace BRALABEX.Utils
{
    public class ServerCertificateValidationScope : IDisposable
    {
        private readonly RemoteCertificateValidationCallback _callback;
        static ServerCertificateValidationScope()
        {
            // Setting the idle time to 0 closes idle connections at once, so later requests open
            // new TLS connections.
            ServicePointManager.MaxServicePointIdleTime = 0;
        }
        /// <summary>
        /// Registers nothing; Dispose then removes a null delegate, which leaves the callback list
        /// unchanged.
        /// </summary>
        public ServerCertificateValidationScope()
        {
        }
        public ServerCertificateValidationScope(object request)
        {
            // Captures the earlier callback so requests outside this scope keep their previous
            // rule.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            _callback = (sender, certificate, chain, errors) =>
            {
                if (sender == request || request == null)
                {
                    return ValidateSSLCertificate(sender, certificate, chain, errors);
                }
                else if (previous != null)
                {
                    return previous(sender, certificate, chain, errors);
                }
                return errors == SslPolicyErrors.None;
            };
            // The global callback is static, so it affects every request in the process until
            // Dispose runs.
            ServicePointManager.ServerCertificateValidationCallback += _callback;
        }
        public void Dispose()
        {
            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                ServicePointManager.ServerCertificateValidationCallback -= _callback;
            }
        }
        /// <summary>
        /// Accepts only certificates whose subject contains one of a fixed set of substrings,
        /// compared in lower case.
        /// </summary>
        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    // Rejects any policy error other than a chain error, such as a name mismatch
                    // or a missing certificate.
                    if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
                    {
                        return false;
                    }
                    if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    {
                        if (chain == null || chain.ChainStatus == null)
                        {
                            return false;
                        }
                        else
                        {
                            // A chain error passes only if no single chain status entry reports an
                            // error.
                            foreach (X509ChainStatus status in chain.ChainStatus)
                            {
                                if (status.Status != X509ChainStatusFlags.NoError)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                HttpWebRequest request = sender as HttpWebRequest;
                X509Certificate2 cert2 = new X509Certificate2(certificate);
                string cn2 = cert2.Subject;
                cert2.Dispose();
                // Reached with no policy errors or with a chain whose statuses are all clear. Even
                // then, a subject that matches no substring ends in the final false.
                if (cn2.ToLowerInvariant().Contains("samplevendor") || cn2.ToLowerInvariant().Contains("sample corporation") || cn2.ToLowerInvariant().Contains(".intranet.example") || cn2.ToLowerInvariant().Contains(".samplevendor.example") || cn2.ToLowerInvariant().Contains(".partners.example"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure while reading the certificate counts as a rejection.
                return false;
            }
            return false;
        }
    }
}
