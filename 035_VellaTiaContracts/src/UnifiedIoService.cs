/*
 * Declares a WCF service contract and a two-valued source kind; its operations take a source and
 * host, return a boolean address check, and return a string for a file path.
 */
using System.ServiceModel;

namespace VellaTia.Contracts
{
    public enum UnifiedLedmSource
    {
        Net, Usb
    }

    [ServiceContract]
    public interface IUnifiedIoContract
    {
        [OperationContract]
        void Initialize(UnifiedLedmSource source, string host);

        [OperationContract]
        bool VerifyAddress();

        [OperationContract]
        string GetLedmData(string ledmFilePath);
    }
}
