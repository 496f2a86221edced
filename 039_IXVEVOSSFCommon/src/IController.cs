using System.Net;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// What the web server routes a request to: the default action, and the request that made it.
    /// </summary>
    public interface IController
    {
        object DefaultAction();
        HttpListenerRequest Request { get; }
    }

    /// <summary>
    /// A controller that runs a scan and keeps its progress in the result cache.
    /// </summary>
    public interface ISoftwareController : IController
    {
        void Run();
        ScanResult Results();
    }
}
