/*
 * Builds a local named-pipe service address by inserting the given identifier into a fixed URI
 * pattern.
 */
namespace VellaTia.Contracts
{
    public static class UnifiedIoEndpoint
    {
        private const string ServiceEndpointFmt = "net.pipe://localhost/UnifiedIo_{0}";

        public static string GetServiceEndpoint(string guid)
        {
            return string.Format(ServiceEndpointFmt, guid);
        }
    }
}
