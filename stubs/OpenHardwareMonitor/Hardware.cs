// Plain stand-in for the OpenHardwareMonitor library: reading the sensors needs its kernel driver,
// which does not exist here, so the computer reports no hardware.
namespace OpenHardwareMonitor.Hardware
{
    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,
        SmallData
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        string Name { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool HDDEnabled { get; set; }

        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
