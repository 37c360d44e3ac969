/*
 * Refreshes sensor readings by calling Update on each hardware item before visiting its
 * sub-hardware in turn. Sensors and parameters are left untouched.
 */
using OpenHardwareMonitor.Hardware;

namespace RetroKelvin
{
    // Required by OHM: hardware is only polled when it is visited.
    internal class UpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }

        public void VisitHardware(IHardware hardware)
        {
            hardware.Update();
            foreach (IHardware subHardware in hardware.SubHardware)
                subHardware.Accept(this);
        }

        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }
}
