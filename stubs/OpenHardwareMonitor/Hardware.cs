// Stand-in for Open Hardware Monitor's library: hardware and sensors whose values Update reads
// again from the readings file.
using System.Collections.Generic;

namespace OpenHardwareMonitor.Hardware
{
    internal class Hardware : IHardware
    {
        private readonly string _key;
        internal readonly List<ISensor> SensorList = new List<ISensor>();
        internal readonly List<IHardware> SubHardwareList = new List<IHardware>();

        public Hardware(Reading r)
        {
            _key = r.HardwareKey;
            Name = r.HardwareName;
            HardwareType = r.HardwareType;
        }

        public string Name { get; private set; }
        public HardwareType HardwareType { get; private set; }
        public ISensor[] Sensors { get { return SensorList.ToArray(); } }
        public IHardware[] SubHardware { get { return SubHardwareList.ToArray(); } }

        /// <summary>
        /// Sensors are fixed at Open; one missing from the file now has no value.
        /// </summary>
        public void Update()
        {
            // Rereads the whole readings file on every call, where the library polls the chips.
            // This lets a test rewrite the file between refreshes.
            List<Reading> readings = Reading.ReadFile();
            foreach (Sensor s in SensorList)
            {
                s.Value = null;
                foreach (Reading r in readings)
                {
                    if (r.HardwareKey == _key && r.SensorType == s.SensorType && r.SensorName == s.Name)
                    {
                        s.Value = r.Value;
                        break;
                    }
                }
            }
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }
    }

    internal class Sensor : ISensor
    {
        public Sensor(IHardware hardware, SensorType type, string name, float? value)
        {
            Hardware = hardware;
            SensorType = type;
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public SensorType SensorType { get; private set; }
        public float? Value { get; set; }
        public IHardware Hardware { get; private set; }
    }
}
