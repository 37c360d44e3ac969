// Stand-in for Open Hardware Monitor's library: Open builds the hardware of the enabled groups
// from the readings file named by OHM_SENSORS instead of probing the chips.
using System.Collections.Generic;

namespace OpenHardwareMonitor.Hardware
{
    public class Computer : IComputer
    {
        private IHardware[] _hardware = new IHardware[0];

        /// <summary>
        /// These flags are read only by Open here, so changing one after Open has no effect until
        /// Open runs again. Open Hardware Monitor instead adds or removes that hardware group at
        /// once.
        /// </summary>
        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool MainboardEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }
        public bool HDDEnabled { get; set; }

        public IHardware[] Hardware { get { return _hardware; } }

        public void Open()
        {
            List<IHardware> top = new List<IHardware>();
            Dictionary<string, Hardware> byKey = new Dictionary<string, Hardware>();
            foreach (Reading r in Reading.ReadFile())
            {
                Hardware hw;
                if (!byKey.TryGetValue(r.HardwareKey, out hw))
                {
                    Hardware parent = null;
                    if (r.Parent != null && !byKey.TryGetValue(r.Parent, out parent))
                        throw r.Error("unknown parent hardware '" + r.Parent + "'");
                    hw = new Hardware(r);
                    byKey.Add(r.HardwareKey, hw);
                    // Sub-hardware is kept or dropped with its parent's group.
                    if (parent != null) parent.SubHardwareList.Add(hw);
                    else if (IsEnabled(hw.HardwareType)) top.Add(hw);
                }
                hw.SensorList.Add(new Sensor(hw, r.SensorType, r.SensorName, r.Value));
            }
            _hardware = top.ToArray();
        }

        public void Close()
        {
            _hardware = new IHardware[0];
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hw in _hardware)
                hw.Accept(visitor);
        }

        private bool IsEnabled(HardwareType type)
        {
            switch (type)
            {
                case HardwareType.CPU: return CPUEnabled;
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAti: return GPUEnabled;
                case HardwareType.RAM: return RAMEnabled;
                case HardwareType.Mainboard: return MainboardEnabled;
                case HardwareType.TBalancer:
                case HardwareType.Heatmaster: return FanControllerEnabled;
                case HardwareType.HDD: return HDDEnabled;
            }
            // A SuperIO chip is only found on a mainboard, as its sub-hardware.
            return false;
        }
    }
}
