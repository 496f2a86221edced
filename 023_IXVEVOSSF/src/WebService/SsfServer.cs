/*
 * Contracts for routing a controller name to a controller, and for starting and stopping the
 * server.
 */
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.WebService
{
    public interface IRouter
    {
        void IgnoreRoute(string routeName);
        IController GetController(string routeName, string queryString, System.Net.HttpListenerRequest request);

    }

    public interface ISsfServer
    {
        void Start();
        void Stop();
    }

}
