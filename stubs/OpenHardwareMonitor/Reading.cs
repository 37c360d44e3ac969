// Stand-in for Open Hardware Monitor's library: one line of the readings file,
// "hardware type | hardware name | sensor type | sensor name | value".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace OpenHardwareMonitor.Hardware
{
    internal class Reading
    {
        public HardwareType HardwareType;
        public string HardwareKey;
        public string Parent;
        public string HardwareName;
        public SensorType SensorType;
        public string SensorName;
        public float? Value;
        private string _where;

        /// <summary>
        /// No OHM_SENSORS, or no file there, reads as a machine with no known chips.
        /// </summary>
        public static List<Reading> ReadFile()
        {
            List<Reading> list = new List<Reading>();
            string path = Environment.GetEnvironmentVariable("OHM_SENSORS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return list;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Reading r = new Reading();
                r._where = path + " line " + (i + 1);
                string[] f = line.Split('|');
                if (f.Length != 5) throw r.Error("expected 5 fields separated by '|'");
                for (int j = 0; j < f.Length; j++) f[j] = f[j].Trim();

                if (!Enum.IsDefined(typeof(HardwareType), f[0])) throw r.Error("unknown hardware type '" + f[0] + "'");
                r.HardwareType = (HardwareType)Enum.Parse(typeof(HardwareType), f[0]);
                // "Parent > Child" names a sub-hardware of the top-level hardware Parent.
                int gt = f[1].IndexOf('>');
                r.HardwareName = gt < 0 ? f[1] : f[1].Substring(gt + 1).Trim();
                r.Parent = gt < 0 ? null : f[1].Substring(0, gt).Trim();
                r.HardwareKey = gt < 0 ? f[1] : r.Parent + " > " + r.HardwareName;

                if (!Enum.IsDefined(typeof(SensorType), f[2])) throw r.Error("unknown sensor type '" + f[2] + "'");
                r.SensorType = (SensorType)Enum.Parse(typeof(SensorType), f[2]);
                r.SensorName = f[3];

                float v;
                if (f[4] == "" || f[4] == "-") r.Value = null;
                else if (float.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) r.Value = v;
                else throw r.Error("value '" + f[4] + "' is not a number");
                list.Add(r);
            }
            return list;
        }

        public FormatException Error(string message)
        {
            return new FormatException(_where + ": " + message);
        }
    }
}
