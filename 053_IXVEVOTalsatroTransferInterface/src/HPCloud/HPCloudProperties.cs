/*
 * Declares cloud object storage settings: separate identity and storage endpoints, a tenant id and
 * an access and secret key pair, added to the shared transfer properties.
 */
namespace IXVEVO.Talsatro.TransferInterface.HPCloud
{
    /// <summary>
    /// Properties for IXVEVO Cloud Object Storage
    /// </summary>
    public interface HPCloudProperties : ITransferInterfaceProperties
    {
        string HpCloudIdentityEndpoint { get; }
        string HpCloudObjectStorageEndpoint { get; }
        string HpCloudTenantId { get; }
        string HpCloudAccessKey { get; }
        string HpCloudSecretKey { get; }
    }
}
