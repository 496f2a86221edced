/*
 * Settings HpCloudClient reads when it is constructed: the identity and storage endpoints, the
 * tenant id, and the access and secret key pair.
 */
namespace IXVEVO.Talsatro.TransferInterface.HPCloud
{
  public interface IHPCloudProperties : ITransferInterfaceProperties, TransferInterface.CpsConfig.ICpsProperties
  {
    string HpCloudIdentityEndpoint { get; }
    string HpCloudObjectStorageEndpoint { get; }
    string HpCloudTenantId { get; }
    string HpCloudAccessKey { get; }
    string HpCloudSecretKey { get; }
  }
}
