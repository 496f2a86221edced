using System.Linq;
using Ixvevo.PrintScanDoctor;
using Ixvevo.PrintScanDoctor.Enums;
using Microsoft.Win32;
using Xunit;

namespace SupportTests
{
    [Collection("WMI repository")]
    public class PrintScanDoctorTests
    {
        [Fact]
        public void AFixTurnsAnOfflineQueueOnlineAndClearsItsStuckJobs()
        {
            // A WSD queue set to "use printer offline", offline, with two jobs; its printer is this machine.
            ActiveHealthServiceTests.UseWmiRepository(@"{""Win32_Printer"": [{""Name"": ""Office"", ""PortName"": ""WSD-5a1"", ""DriverName"": ""Office Driver"",
                ""PrinterStatus"": 7, ""WorkOffline"": true, ""Attributes"": 0}],
                ""Win32_PrintJob"": [{""Name"": ""Office, 1""}, {""Name"": ""Office, 2""}], ""Win32_TCPIPPrinterPort"": [], ""Win32_Service"": [{""Name"": ""Spooler"", ""State"": ""Running""}]}");
            using (RegistryKey pnp = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\Office\PnPData"))
                pnp.SetValue("DeviceInstanceId", @"SWD\PRINTENUM\WSD-5a1");
            using (RegistryKey port = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\WSD-5a1"))
                port.SetValue("ContainerID", "{5a1c0000-0000-0000-0000-000000000001}");
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:5a1c0000-0000-0000-0000-000000000001"))
                device.SetValue("LocationInformation", "http://127.0.0.1:3911/5a1");
            var request = new PsdrTestRequest { Id = TestId.SingleAutoRunTest, Type = RequestType.Fix, PrintQueueName = "Office" };

            PsdrTestResponse fixedResponse = new PrintScanDoctor().RunSingleTest(request);

            Assert.Equal(DiagnoseResult.Unhealthy, fixedResponse.DiagnoseInfo.Result);
            Assert.Equal(new[] { "UsePrinterOfflineChecked", "PrinterStateOffline", "JobsStuckInPrintQueue" },
                fixedResponse.DiagnoseInfo.DetectedProblemList.Select(problem => problem.Id.ToString()));
            Assert.Equal(new[] { "UncheckUsePrinterOffline Success", "ClearAllPrintJobs Success" },
                fixedResponse.FixInfo.AttemptedFixActionList.Select(action => action.Id + " " + action.Status));

            request.Type = RequestType.Diagnose;
            Assert.Equal(DiagnoseResult.Healthy, new PrintScanDoctor().RunSingleTest(request).DiagnoseInfo.Result);
        }
    }
}
