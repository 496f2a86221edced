using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.Thermal;
using log4net;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace IXVEVO.ActiveHealth.Agents.Thermal
{
    public class ThermalAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalAgent));
        private Computer _thermalComputer;
        private bool _canCollectHD = true;

        public override string Name
        {
            get
            {
                return "Thermal";
            }
        }

        public override Type DataClassType
        {
            get
            {
                return typeof(ThermalDataClass);
            }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return WindowsEventCodes.ERROR_THERMAL;
            }
        }

        public override void CollectNewDataClasses(System.IO.FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // Every changed reading is collected with the flag set to true.
            GetNewDataClasses(agentStateFile).ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> of the new <see cref="DataClass"/> values to be sent
        /// </summary>
        /// <param name="agentStateFile">The serialized agent state to be used for comparison with new values</param>
        /// agentStateFile <see cref="System.IO.FileInfo"/>.
        private List<DataClass> GetNewDataClasses(System.IO.FileInfo agentStateFile)
        {
            // Initializing Open Hardware Monitor's Computer, to gather CPU and GPU data
            _thermalComputer = new Computer() { CPUEnabled = true, GPUEnabled = true };
            // The computer is opened on every collection and closed when the collection ends,
            // whether or not it succeeds.
            _thermalComputer.Open();
            try
            {

            string diskToolPath = AdditionalSharedExecutableDataFolder("DiskCheck");

            // A failed signature check turns off disk collection for this run; the check is
            // repeated on every run.
            _canCollectHD = DiskCheckExecutableIsSigned(diskToolPath);
            if (!_canCollectHD)
            {
                string logMessage = string.Format("SmartDrive executable didn't pass digital signature validation - won't collect hard drive information. [{0}]", System.IO.Path.Combine(diskToolPath, "ETD_GetSMART.exe"));
                EventLogUtils.WriteEntryInEvents(logMessage, EventLogEntryType.Warning, WindowsEventCodes.WARNING_THERMAL_PROCESSOR);
                LOG.Warn(logMessage);
                _canCollectHD = false;
            }

            List<DataClass> newValues = new List<DataClass>();
            List<DataClass> currentValues = FetchNewValues();
            // Previous readings are matched by ThermalName alone, so names must stay unique and
            // stable across runs; if two readings share a name, only the first saved one is
            // compared.
            List<ThermalDataClass> previousValues = new List<ThermalDataClass>(DataClassUtils.DeserializeArrayFromJson<ThermalDataClass>(agentStateFile));

            foreach (ThermalDataClass currentData in currentValues)
            {
                ThermalDataClass previousData = previousValues.Find(data => data.ThermalName == currentData.ThermalName);

                // A sensor seen for the first time counts as changed, and so does any difference
                // in state, however small.
                if (previousData == null || previousData.ThermalState != currentData.ThermalState)
                {
                    newValues.Add(currentData);
                }
            }
            // All current readings are saved as the new state for comparison on the next run.
            FileVersioning.Instance.AddJsonSerializable(agentStateFile, currentValues);

            return newValues;
            }
            finally
            {
                // Closing the thermal sensors computer for housekeeping
                _thermalComputer.Close();
            }
        }

        /// <summary>
        /// Returns an array of <see cref="byte"/> with sensors information
        /// </summary>
        /// <param name="commandCode">The <see cref="byte"/> containing the thermal data requested</param>
        /// commandCode <see cref="byte"/> telling the command which data to fetch.
        private byte[] ExecuteCaslThermalDiagnosticCommand(byte commandCode)
        {
            byte[] diagnosticData;

            // The command code goes in the first byte and the other three are zero.
            byte[] inputData = new byte[4] { commandCode, 0x00, 0x00, 0x00 };

            try
            {
                diagnosticData = CaslUtils.ExecuteCaslCommand<byte[]>("Diags.ThermalDiagnostics", inputData);
            }
            catch (Exception error)
            {
                string errorMessage = "Error executing ThermalDiagnostics command: " + error.Message;
                EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Warning, WindowsEventCodes.WARNING_THERMAL_CASL_DIAGNOSTICS);
                LOG.Warn(errorMessage);
                // A failed command returns null, and callers treat that the same as no readings.
                diagnosticData = null;
            }
            return diagnosticData;
        }


        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for thermal sensors
        /// </summary>
        private List<DataClass> FetchNewValues()
        {
            List<DataClass> dataClasses = new List<DataClass>();
            dataClasses.AddRange(FetchCpuValues());
            dataClasses.AddRange(FetchGpuValues());
            dataClasses.AddRange(FetchBatteryValues());

            // Disk readings are skipped when the signature check fails.
            if (_canCollectHD)
            {
                dataClasses.AddRange(FetchHardDiskValues());
            }

            dataClasses.AddRange(FetchSystemValues());
            dataClasses.AddRange(FetchFanValues());

            return dataClasses;
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for CPUs
        /// </summary>
        private List<DataClass> FetchCpuValues()
        {
            LOG.Debug("Fetching CPU values");
            List<DataClass> list = new List<DataClass>();
            int cpuCount = 0;

            // Iterating through the multiple CPUs, according to Open Hardware Monitor
            IEnumerable<IHardware> cpus = _thermalComputer.Hardware.Where(hardware => hardware.HardwareType == HardwareType.CPU);

            foreach (IHardware cpu in cpus)
            {
                cpu.Update();
                // Only the sensor named "CPU Package" counts, and a CPU without it is skipped
                // without taking a number.
                ISensor temperatureSensor = cpu.Sensors.Where(sensor => sensor.SensorType == SensorType.Temperature && sensor.Name == "CPU Package").FirstOrDefault();

                if (temperatureSensor != null)
                {
                    list.Add(new ThermalDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = ThermalDataClass.THERMAL_TYPE_SENSOR,
                        ThermalName = "CPU-" + cpuCount++,
                        ThermalState = Convert.ToInt64(temperatureSensor.Value),
                        Source = "OpenHardwareLib"
                    });
                }
            }

            // The diagnostics fallback runs only when Open Hardware Monitor gave no CPU readings,
            // so the two sources never mix in one run.
            if (list.Count == 0 && CheckCaslPresence())
            {
                // Executes CASL ThermalDiagnostic command
                byte[] containerSlotStates = ExecuteCaslCpu();

                if (containerSlotStates != null)
                    // The first byte represents the number of CPUs
                    for (int cpu = 1, cpuTotal = containerSlotStates[0]; cpu <= cpuTotal; cpu++)
                    {
                        list.Add(new ThermalDataClass()
                        {
                            DateTime = DateTime.Now,
                            ThermalType = ThermalDataClass.THERMAL_TYPE_SENSOR,
                            ThermalName = "CPU-" + cpu,
                            ThermalState = (long)containerSlotStates[cpu],
                            Source = "WMIThermalDiags"
                        });
                    }
            }

            return list;
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for GPUs
        /// </summary>
        private List<DataClass> FetchGpuValues()
        {
            LOG.Debug("Fetching GPU values");
            List<DataClass> list = new List<DataClass>();
            int gpuCount = 0;

            // Iterating through the multiple GPUs, according to Open Hardware Monitor
            IEnumerable<IHardware> gpus = _thermalComputer.Hardware.Where(hardware => hardware.HardwareType == HardwareType.GpuNvidia || hardware.HardwareType == HardwareType.GpuAti);

            foreach (IHardware gpu in gpus)
            {
                gpu.Update();
                // Only the sensor named "GPU Core" is used, from NVIDIA or ATI hardware.
                ISensor temperatureSensor = gpu.Sensors.Where(sensor => sensor.SensorType == SensorType.Temperature && sensor.Name == "GPU Core").FirstOrDefault();

                if (temperatureSensor != null)
                {
                    list.Add(new ThermalDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = ThermalDataClass.THERMAL_TYPE_SENSOR,
                        ThermalName = "GPU-" + gpuCount++,
                        ThermalState = Convert.ToInt64(temperatureSensor.Value),
                        Source = "OpenHardwareLib"
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for hard disks.
        /// </summary>
        private List<DataClass> FetchHardDiskValues()
        {
            LOG.Debug("Fetching HD Values");
            List<DataClass> list = new List<DataClass>();
            HashSet<SmartDiskAttributes> smartDiskAttributes = GetSmartDiskAttributes();
            int diskCount = 0;

            // SMART attribute with ID 194 is the Temperature Attribute
            smartDiskAttributes.Where(smartAttribute => smartAttribute.AttributeID == 194)
                               .ToList()
                               .ForEach(temperatureAttribute => list.Add(new ThermalDataClass()
                               {
                                   DateTime = DateTime.Now,
                                   ThermalType = ThermalDataClass.THERMAL_TYPE_SENSOR,
                                   ThermalName = "HardDisk-" + ++diskCount,
                                   ThermalState = temperatureAttribute.AttributeRawHi,
                                   Source = "GetSMART"
                               }));
            return list;
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for batteries.
        /// </summary>
        private List<DataClass> FetchBatteryValues()
        {
            LOG.Debug("Fetching battery values");
            return FetchValuesFromCasl(4, ThermalDataClass.THERMAL_TYPE_SENSOR, "Battery", "WMIBatteryInfo");
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for systems.
        /// </summary>
        private List<DataClass> FetchSystemValues()
        {
            LOG.Debug("Fetching system values");
            return FetchValuesFromCasl(6, ThermalDataClass.THERMAL_TYPE_SENSOR, "System", "WMIThermalDiags");
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values for Fans.
        /// </summary>
        private List<DataClass> FetchFanValues()
        {
            LOG.Debug("Fetching fan values");
            return FetchValuesFromCasl(3, ThermalDataClass.THERMAL_TYPE_FAN, "Fan", "WMIThermalDiags");
        }

        /// <summary>
        /// Returns a <see cref="List<T>"/> with <see cref="DataClass"/> values.
        /// Can be configured to be used in any type of thermal sensor.
        /// </summary>
        /// <param name="commandCode">The <see cref="byte"/> containing the type of sensor that should be collected from CASL.</param>
        /// <param name="thermalType">The <see cref="string"/> representing the type that should be assigned in the DataClass. It's one of the constants in <see cref="ThermalDataClass"/>.</param>
        /// <param name="thermalName">The <see cref="string"/> representing the type of the thermal sensor that will be added to the ThermalName property of the DataClass.</param>
        /// <param name="source">The <see cref="string"/> containing the source from which the data is being collected.</param>
        protected virtual List<DataClass> FetchValuesFromCasl(byte commandCode, string thermalType, string thermalName, string source)
        {
            List<DataClass> list = new List<DataClass>();

            if (CheckCaslPresence())
            {
                // Executes CASL ThermalDiagnostic command
                byte[] containerSlotStates = ExecuteCaslThermalDiagnosticCommand(commandCode);

                if (containerSlotStates != null)
                {
                    // The first byte represents the number of thermal sensors
                    for (int i = 1, sensors = containerSlotStates[0]; i <= sensors; i++)
                    {
                        // A zero reading is left out, and the numbering of the remaining readings
                        // is kept.
                        if (containerSlotStates[i] != 0)
                        {
                            list.Add(new ThermalDataClass()
                            {
                                DateTime = DateTime.Now,
                                ThermalType = thermalType,
                                ThermalName = thermalName + "-" + i,
                                ThermalState = containerSlotStates[i],
                                Source = source
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// These virtual members wrap the static utility calls so they can be overridden.
        /// </summary>
        protected virtual bool DiskCheckExecutableIsSigned(string filePath)
        {
            LOG.Debug("Validating if the disk check executable is signed...");
            return DiskCheckUtils.ExecutableIsSigned(filePath);
        }

        protected virtual bool CheckCaslPresence()
        {
            return CaslUtils.CaslPresent;
        }

        protected virtual byte[] ExecuteCaslCpu()
        {
            return ExecuteCaslThermalDiagnosticCommand(1);
        }

        protected virtual HashSet<SmartDiskAttributes> GetSmartDiskAttributes()
        {
            LOG.Debug("Reading disk values from smart disk executable...");
            return DiskCheckUtils.GetData(AdditionalSharedDataFolder("DiskCheck"), AdditionalSharedExecutableDataFolder("DiskCheck"));
        }
    }
}
