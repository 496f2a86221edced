namespace IXVEVO.Talsatro.TransferInterface.Amazon
{
    /// <summary>
    /// Properties for the Amazon S3 client
    /// </summary>
    public interface IAmazonProperties : ITransferInterfaceProperties
    {
        string AwsRegionEndpoint { get; }
        string AwsAccessKey { get; }
        string AwsSecretKey { get; }
    }
}
