using System;
using System.Threading;
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.WebService
{
    /// <summary>
    /// Starts the web server on the port of the "Port" app setting (8092 without one) and stops
    /// it when standard input closes or a line is entered.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            int port;
            SsfServer server = int.TryParse(SsfConfigurationManager.AppSettings["Port"], out port)
                ? new SsfWebserver(port) : new SsfWebserver();
            server.Start();
            Console.WriteLine("Listening; press Enter to stop.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
