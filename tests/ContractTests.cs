using VellaTia.Contracts;
using Xunit;

namespace SupportTests
{
    public class ContractTests
    {
        [Fact]
        public void ServiceEndpointIsOnePipePerInstance()
        {
            Assert.Equal("net.pipe://localhost/UnifiedIo_abc", UnifiedIoEndpoint.GetServiceEndpoint("abc"));
        }
    }
}
