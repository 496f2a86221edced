/*
 * Declares the Adp settings an Apollo transfer reads: five strings and one structured flag, added
 * to the shared transfer and configuration properties.
 */
namespace IXVEVO.Talsatro.TransferInterface.ApolloDataPlatform
{
    using IXVEVO.Talsatro.TransferInterface.CpsConfig;

    /// <summary>
    /// Properties for Apollo integration
    /// </summary>
    public interface IApolloProperties : ITransferInterfaceProperties
    {
        string AdpEndpoint { get; }

        string AdpUid { get; }

        string AdpApplication { get; }

        string AdpContent { get; }

        bool AdpStructured { get; }

        string AdpSecretKey { get; }
    }
}
