/*
 * Runs a console host that serves the unified IO contract over a named pipe at an address built
 * from a start guid, which is taken from the first argument or newly generated. The static
 * constructor reads the idle timeout, starts a one-shot timer that ends the process when it fires,
 * and sets up debug logging before Main runs. Service calls push the timer back through
 * ResetIdleTimer, so the process lives until it sits idle for the whole timeout or Enter is
 * pressed on the console. Main then closes the host and flushes the log.
 */
using IXVEVO.SSF.Common;
using VellaTia.Contracts;
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;

namespace UnifiedIoLauncher
{
        class Program
        {           
                static readonly TimeSpan Timeout;
                static readonly Timer IdleTimer;

                static Program()
                {
                        // The one-shot timer below is built with this value as its due time, so
                        // the countdown starts here, before Main runs.
                        Timeout = GetTimeout();
                        IdleTimer = new Timer((state) =>
                        {
                                Console.WriteLine("UnifiedIoLauncher timed out. Shutting down.");
                                DebugLog.LogDebugMessage("UnifiedIoLauncher timed out. Shutting down.");
                                Environment.Exit(1);
                        }, null, Timeout, TimeSpan.FromMilliseconds(-1));

                        DebugLog.Init(
                                "Software\\MellaDor\\HPActiveSupport\\HPSF",
                                "C:\\ProgramData\\MellaDor\\HP Support Framework\\Debug",
                                "unifiedio",
                                false);
                }

                private static TimeSpan GetTimeout()
                {
                        double result;
                        // A missing setting gives null and text that isn't a number fails to
                        // parse; both fall back to 10 minutes. Fractions are kept, so "2.5" gives
                        // 2 minutes 30 seconds.
                        if(!double.TryParse(ConfigurationManager.AppSettings["IdleTimeoutMinutes"], out result))
                        {
                                result = 10;
                        }

                        return TimeSpan.FromMinutes(result);
                }

                /// <summary>
                /// Re-arms the one-shot timer to fire a full Timeout from now, dropping whatever
                /// time was left.
                /// </summary>
                internal static void ResetIdleTimer()
                {
                        IdleTimer.Change(Timeout, TimeSpan.FromMilliseconds(-1));
                }

                static void Main(string[] args)
                {
                        try
                        {
                                // The guid sets the pipe address clients must connect to. A
                                // generated one can only be learned from the console and log lines
                                // printed after Open.
                                string startGuid = args.Length > 0 ? args[0] : Guid.NewGuid().ToString();

                                // Create the service host.
                                using(ServiceHost shost = new ServiceHost(typeof(UnifiedIoImpl)))
                                {
                                        // Every fault sent to clients then carries exception
                                        // details, whether or not configuration already added this
                                        // behavior.
                                        var debugBehavior = shost.Description.Behaviors.Find<ServiceDebugBehavior>();
                                        if(debugBehavior == null)
                                        {
                                                shost.Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = true });
                                        }
                                        else if(!debugBehavior.IncludeExceptionDetailInFaults)
                                        {
                                                debugBehavior.IncludeExceptionDetailInFaults = true;
                                        }

                                        // Restarts the countdown so time spent before this point
                                        // does not shorten the first idle window.
                                        ResetIdleTimer();
                                        shost.AddServiceEndpoint(typeof(IUnifiedIoContract), new NetNamedPipeBinding(), UnifiedIoEndpoint.GetServiceEndpoint(startGuid));
                                        shost.Faulted += shost_Faulted;

                                        // The endpoint and the Faulted handler are attached before
                                        // Open, since the host description can't be changed once
                                        // it is open.
                                        shost.Open();

                                        DebugLog.LogDebugMessage(string.Format("Service is started with guid '{0}'", startGuid));
                                        Console.WriteLine("Service is started with guid '{0}'.\nPress <ENTER> to exit.", startGuid);

                                        // Make the service stay alive until <ENTER> is hit.
                                        Console.ReadLine();
                                        Console.WriteLine("Shutting down...");
                                        shost.Close();
                                }
                        }
                        catch(Exception e)
                        {
                                // Any failure in setup or shutdown is only logged, and execution
                                // still reaches the flush below.
                                DebugLog.LogDebugMessage(string.Format("Unknown exception. Terminating: {0}", e));
                        }

                        // Need these to reach the log file before we shut down.
                        DebugLog.Flush(true);
                }

                static void shost_Faulted(object sender, EventArgs e)
                {
                        DebugLog.LogDebugMessage(string.Format("Faulted: '{0}', '{1}'", sender, e));
                }
        }
}
