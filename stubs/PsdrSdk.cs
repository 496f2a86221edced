// Stand-in for the print/scan doctor's bridge SDK, whose elevated service talks to the Windows
// print spooler. Here the spooler's queues are WMI's Win32_Printer (the WMI stand-in's repository:
// PrinterStatus 7 is offline, WorkOffline sets "use printer offline", Win32_PrintJob names
// "<queue>, <id>" count as its jobs) and its TCP/IP ports Win32_TCPIPPrinterPort (Name,
// HostAddress); what the doctor changes (ports, queues, states, jobs cleared) is kept in memory
// for the process, and a port it makes is also written where Windows keeps the port's address.
namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    public enum PrintCommands
    {
        ClearPrintJobs,
        SetPrinterOnline,
        ResumePrinter
    }
}

namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading.Tasks;
    using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
    using Microsoft.Win32;
    using Newtonsoft.Json.Linq;

    public static class PsdrHelper
    {
        private const int StatusPaused = 0x1, StatusError = 0x2, StatusOffline = 0x80, AttributeWorkOffline = 0x400;

        private class Queue
        {
            public string Name, PortName, DriverName, FixSuccessInfo = string.Empty;
            public int Status, Attributes, Jobs;
        }

        private static Dictionary<string, Queue> queues;
        private static Dictionary<string, string> ports;
        private static readonly object spooler = new object();

        private static IEnumerable<ManagementBaseObject> Wmi(string className)
        {
            try
            {
                return new ManagementObjectSearcher(@"root\cimv2", "SELECT * FROM " + className).Get().Cast<ManagementBaseObject>().ToList();
            }
            catch (ManagementException)
            {
                return Enumerable.Empty<ManagementBaseObject>();
            }
        }

        private static T Spooler<T>(Func<T> action)
        {
            lock (spooler)
            {
                if (queues == null)
                {
                    List<string> jobs = Wmi("Win32_PrintJob").Select(job => job["Name"] as string ?? string.Empty).ToList();
                    queues = Wmi("Win32_Printer").Select(printer => new Queue
                    {
                        Name = (string)printer["Name"],
                        PortName = printer["PortName"] as string ?? string.Empty,
                        DriverName = printer["DriverName"] as string ?? string.Empty,
                        Status = Convert.ToInt32(printer["PrinterStatus"] ?? 0) == 7 ? StatusOffline : 0,
                        Attributes = Convert.ToInt32(printer["Attributes"] ?? 0) | (true.Equals(printer["WorkOffline"]) ? AttributeWorkOffline : 0),
                        Jobs = jobs.Count(job => job.StartsWith((string)printer["Name"] + ","))
                    }).ToDictionary(queue => queue.Name);
                    ports = Wmi("Win32_TCPIPPrinterPort").ToDictionary(port => (string)port["Name"], port => "Standard TCP/IP Port");
                    foreach (Queue queue in queues.Values.Where(queue => !ports.ContainsKey(queue.PortName)))
                        ports[queue.PortName] = "Local Port";
                }
                return action();
            }
        }

        private static Task<bool> OnQueue(string name, Action<Queue> action)
        {
            return Task.FromResult(Spooler(() =>
            {
                if (name == null || !queues.TryGetValue(name, out Queue queue))
                    return false;
                action(queue);
                return true;
            }));
        }

        public static Task<JObject> GetPrinterInfoAsync(string printQueueName)
        {
            return Task.FromResult(Spooler(() => printQueueName != null && queues.TryGetValue(printQueueName, out Queue queue)
                ? new JObject
                {
                    { "printerName", queue.Name }, { "portName", queue.PortName }, { "driverName", queue.DriverName },
                    { "jobs", queue.Jobs }, { "status", queue.Status }, { "attributes", queue.Attributes },
                    { "isRoamQueue", false }, { "roamQueuePortName", string.Empty }, { "printerOfflineFixPortName", string.Empty },
                    { "diagonoseAndFixSuccessInfo", queue.FixSuccessInfo }
                }
                : null));
        }

        public static Task<bool> SetPrinterInfoAsync(string printQueueName, PrintCommands command)
        {
            return OnQueue(printQueueName, queue =>
            {
                switch (command)
                {
                    case PrintCommands.ClearPrintJobs:
                        queue.Jobs = 0;
                        queue.Status &= ~StatusError;
                        break;
                    case PrintCommands.SetPrinterOnline:
                        queue.Attributes &= ~AttributeWorkOffline;
                        queue.Status &= ~StatusOffline;
                        break;
                    case PrintCommands.ResumePrinter:
                        queue.Status &= ~StatusPaused;
                        break;
                }
            });
        }

        /// <summary>Whether the queue's first job is held by an error (the queue shows the error state).</summary>
        public static Task<bool> CheckAgeOfFirstPrintJobInErrorStateAsync(string printQueueName)
        {
            return Task.FromResult(Spooler(() => printQueueName != null && queues.TryGetValue(printQueueName, out Queue queue) && queue.Jobs > 0 && (queue.Status & StatusError) != 0));
        }

        public static Task<bool> CreateTcpIpPortAsync(string portName, string ipAddress)
        {
            return Task.FromResult(Spooler(() =>
            {
                ports[portName] = "Standard TCP/IP Port";
                using (RegistryKey port = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\" + portName))
                    port.SetValue("HostName", ipAddress);
                return true;
            }));
        }

        public static Task<bool> AddLocalPortAsync(string portName)
        {
            return Task.FromResult(Spooler(() => { ports[portName] = "Local Port"; return true; }));
        }

        public static Task<JArray> GetPrinterPortsListAsync()
        {
            return Task.FromResult(Spooler(() => new JArray(ports.Select(port => new JObject { { "portName", port.Key }, { "portDescription", port.Value } }))));
        }

        /// <summary>The queue prints to the port, which must exist; the port's state is its queue's.</summary>
        public static Task<bool> SetPrinterPortAsync(string printQueueName, string portName)
        {
            return Task.FromResult(Spooler(() => ports.ContainsKey(portName) && OnQueue(printQueueName, queue => queue.PortName = portName).Result));
        }

        public static Task<bool> SetPrinterDiagonoseAndFixSuccessInfoAsync(string printQueueName, string info)
        {
            return OnQueue(printQueueName, queue => queue.FixSuccessInfo = info);
        }

        public static Task<bool> AddPrinterAsync(string printQueueName, string portName, string driverName)
        {
            return Task.FromResult(Spooler(() =>
            {
                if (queues.ContainsKey(printQueueName) || !ports.ContainsKey(portName))
                    return false;
                queues[printQueueName] = new Queue { Name = printQueueName, PortName = portName, DriverName = driverName };
                return true;
            }));
        }

        public static Task<bool> SetDefaultPrinterAsync(string printQueueName)
        {
            return OnQueue(printQueueName, queue => { });
        }

        public static Task<bool> DeletePrinterAsync(string printQueueName)
        {
            return Task.FromResult(Spooler(() => queues.Remove(printQueueName)));
        }

        public static Task<bool> UninstallPrinterAsync(string printQueueName)
        {
            return DeletePrinterAsync(printQueueName);
        }

        /// <summary>The service's commands (device and network changes) do not exist here: each answers a failure.</summary>
        public static Task<string> ExecuteRunCommandFunctionAsync(string functionName, string parameters)
        {
            return Task.FromResult("<result><return>FAILED</return><code>1</code><message>" + functionName + " is not available on this system</message></result>");
        }

        /// <summary>Driver metadata packages cannot be installed here.</summary>
        public static Task<bool> InstallDXPForSmartDriverAsync(string metadataSourcePath)
        {
            return Task.FromResult(false);
        }

        /// <summary>A driver counts as staged when a queue uses it.</summary>
        public static Task<bool> IsDriverStagedInfoAsync(string driverName, string driverVersion)
        {
            return Task.FromResult(Spooler(() => queues.Values.Any(queue => queue.DriverName == driverName)));
        }

        public static Task<JObject> GetPrinterDriverInfoAsync(string printQueueName)
        {
            return Task.FromResult(Spooler(() => printQueueName != null && queues.TryGetValue(printQueueName, out Queue queue) ? new JObject { { "driverName", queue.DriverName } } : null));
        }

        /// <summary>The neighbour table cannot be changed here.</summary>
        public static Task<bool> AddIPV6DetailsToNDPTableAsync(string netshCommand)
        {
            return Task.FromResult(false);
        }

        public static Task<bool> IsIPV6AlreadyExistinginNDPTable(string netshCommand)
        {
            return Task.FromResult(false);
        }

        /// <summary>The property of the query's first instance, as text; empty when there is none.</summary>
        public static Task<string> GetWMIPropertyValue(string propertyName, string wmiQuery)
        {
            try
            {
                ManagementBaseObject first = new ManagementObjectSearcher(@"root\cimv2", wmiQuery).Get().Cast<ManagementBaseObject>().FirstOrDefault();
                return Task.FromResult(first?[propertyName]?.ToString() ?? string.Empty);
            }
            catch (ManagementException)
            {
                return Task.FromResult(string.Empty);
            }
        }
    }
}
