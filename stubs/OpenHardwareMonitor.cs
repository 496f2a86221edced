// Stand-in for the Open Hardware Monitor library, which no registry serves: it reads sensors
// through a kernel driver that this host lacks, so the computer it opens has no hardware.
using System.Collections.Generic;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType { CPU, GpuNvidia, GpuAti }

    public enum SensorType { Temperature }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open() { }

        public void Close() { }
    }
}
