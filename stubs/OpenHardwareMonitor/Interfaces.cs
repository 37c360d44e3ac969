// Stand-in for Open Hardware Monitor's library: only the types and members RetroKelvin calls.
namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType { Mainboard, SuperIO, CPU, RAM, GpuNvidia, GpuAti, TBalancer, Heatmaster, HDD }

    /// <summary>
    /// Holds only four of the library's sensor types. The library also has others, such as Voltage
    /// and Fan, so these members' numeric values differ from the library's.
    /// </summary>
    public enum SensorType { Clock, Temperature, Load, Data }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
        IHardware Hardware { get; }
    }

    public interface IParameter
    {
    }
}
