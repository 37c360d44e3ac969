/*
 * Shows a fixed-size window of live CPU, GPU and RAM readings and a scrolling list of every
 * temperature sensor, all read through the Open Hardware Monitor library. The constructor enables
 * the hardware groups, opens the Computer, reads the names and RAM speed once, builds the
 * controls, then runs Tick once at once and again every second from a timer. Each Tick first sends
 * the shared UpdateVisitor through the Computer to refresh the sensor values. It then picks
 * hardware by type, chooses one value per metric through the Named, MaxOf, MaxClock and CpuTemp
 * helpers, and writes the formatted text into the MetricCard labels. The timer pauses while the
 * window is dragged and stops, along with the Computer, when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenHardwareMonitor.Hardware;

namespace RetroKelvin
{
    /// <summary>
    /// Keeps the controls of one card so that SetCard can update them without searching Controls.
    /// MakeCard fills every field, and BarFill and BarTrack stay null for a card built without a
    /// bar.
    /// </summary>
    internal class MetricCard
    {
        public Panel Root;
        public Label Header;
        public Label UsageValue;
        public Label ClockValue;
        public Label TempValue;
        public Panel BarFill;
        public Panel BarTrack;
        public Color Accent;
    }

    internal class MainForm : Form
    {
        private const string UiFont = "Tahoma";
        private const string MonoFont = "Courier New";

        private static readonly Color ColBg = Color.FromArgb(24, 25, 31);
        private static readonly Color ColCard = Color.FromArgb(38, 40, 49);
        private static readonly Color ColTrack = Color.FromArgb(52, 55, 66);
        private static readonly Color ColText = Color.FromArgb(232, 234, 240);
        private static readonly Color ColSub = Color.FromArgb(150, 154, 166);
        private static readonly Color ColCpu = Color.FromArgb(79, 195, 247);
        private static readonly Color ColGpu = Color.FromArgb(129, 199, 132);
        private static readonly Color ColRam = Color.FromArgb(255, 183, 77);
        private static readonly Color ColTemp = Color.FromArgb(239, 121, 138);

        /// <summary>
        /// Opened in the constructor and closed in FormClosed. Its sensor values change only when
        /// _visitor is accepted, which Tick does first.
        /// </summary>
        private readonly Computer _computer;
        private readonly UpdateVisitor _visitor = new UpdateVisitor();
        private readonly Timer _timer = new Timer();

        private MetricCard _cpu, _gpu, _ram;
        private Label _tempsLabel, _status;
        /// <summary>
        /// Read once at startup from WMI. An empty string means no speed was found, and Tick then
        /// shows a dash.
        /// </summary>
        private string _ramSpeed = "";
        /// <summary>
        /// These defaults stay in the card headers when DiscoverNames finds no matching hardware.
        /// </summary>
        private string _cpuName = "CPU";
        private string _gpuName = "GPU";

        public MainForm()
        {
            Text = "RetroKelvin";
            LoadAppIcon();
            BackColor = ColBg;
            ForeColor = ColText;
            Font = new Font(UiFont, 8.25f);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(468, 720);
            AutoScaleMode = AutoScaleMode.Dpi;

            _computer = new Computer();
            _computer.CPUEnabled = true;
            _computer.GPUEnabled = true;
            _computer.RAMEnabled = true;
            _computer.MainboardEnabled = true;
            _computer.FanControllerEnabled = true;
            _computer.HDDEnabled = true;
            // Hardware and sensors are read only after Open, so the name lookup, the UI build and
            // the first Tick must come after this line.
            _computer.Open();

            // RAM speed comes from WMI rather than from the sensor library, and it is read only
            // here, not on each tick.
            _ramSpeed = ReadRamSpeed();
            DiscoverNames();
            // BuildUi copies _cpuName and _gpuName into the card headers, so DiscoverNames must
            // run before it or the headers show the defaults.
            BuildUi();

            _computer.Accept(_visitor);
            // Called directly so the labels show readings at once, instead of the dash
            // placeholders for the first second.
            Tick(null, null);

            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(Tick);
            _timer.Start();

            // The timer is stopped before the Computer is closed so that no later Tick reads
            // closed hardware. Each step swallows its own exception, so a failure in one does not
            // skip the other.
            FormClosed += delegate
            {
                try { _timer.Stop(); } catch { }
                try { _computer.Close(); } catch { }
            };
        }

        /// <summary>
        /// Takes the first manifest resource whose name ends in appicon.ico, ignoring case, so any
        /// prefix on the resource name is accepted. If none matches or loading throws, the window
        /// keeps its default icon.
        /// </summary>
        private void LoadAppIcon()
        {
            try
            {
                Assembly a = Assembly.GetExecutingAssembly();
                string resourceName = null;
                foreach (string n in a.GetManifestResourceNames())
                {
                    if (n.EndsWith("appicon.ico", StringComparison.OrdinalIgnoreCase))
                    {
                        resourceName = n;
                        break;
                    }
                }
                if (resourceName != null)
                {
                    using (Stream s = a.GetManifestResourceStream(resourceName))
                    {
                        if (s != null) Icon = new Icon(s);
                    }
                }
            }
            catch { /* icon is cosmetic; never let it break the window */ }
        }

        /// <summary>
        /// Lays out the controls top to bottom with a running y: the header, three cards (each
        /// MakeCard call moves y past its card plus a 12-pixel gap), the sensor caption, then a
        /// scrolling panel that fills the rest above a 22-pixel footer. With a 468x720 client area
        /// and a margin of 14, width is 440. y goes 14, 54, then 444 after the three 130-pixel
        /// steps, then 468, so the list is 720-468-14-22 = 216 pixels high.
        /// </summary>
        private void BuildUi()
        {
            int margin = 14;
            int width = ClientSize.Width - margin * 2;
            int y = margin;

            Label header = new Label();
            header.Text = "RETROKELVIN";
            header.Font = new Font(UiFont, 13.5f, FontStyle.Bold);
            header.ForeColor = ColText;
            header.AutoSize = true;
            header.Location = new Point(margin, y);
            Controls.Add(header);

            y += 40;

            _cpu = MakeCard("CPU", _cpuName, ColCpu, margin, ref y, width, true);
            _gpu = MakeCard("GPU", _gpuName, ColGpu, margin, ref y, width, true);
            _ram = MakeCard("RAM", "", ColRam, margin, ref y, width, true);

            Label allTempsHeader = new Label();
            allTempsHeader.Text = "ALL TEMPERATURE SENSORS";
            allTempsHeader.Font = new Font(UiFont, 9f, FontStyle.Bold);
            allTempsHeader.ForeColor = ColTemp;
            allTempsHeader.AutoSize = true;
            allTempsHeader.Location = new Point(margin + 2, y);
            Controls.Add(allTempsHeader);

            y += 24;

            Panel listPanel = new Panel();
            listPanel.Location = new Point(margin, y);
            listPanel.Size = new Size(width, ClientSize.Height - y - margin - 22);
            listPanel.BackColor = ColCard;
            listPanel.AutoScroll = true;
            listPanel.Padding = new Padding(10, 8, 10, 8);
            Controls.Add(listPanel);

            _tempsLabel = new Label();
            _tempsLabel.AutoSize = true;
            // A maximum width with zero height lets the AutoSize label wrap at that width and grow
            // downward. The panel's AutoScroll then adds a scrollbar once the label is taller than
            // the panel.
            _tempsLabel.MaximumSize = new Size(width - 28, 0);
            _tempsLabel.Font = new Font(MonoFont, 9f);
            _tempsLabel.ForeColor = ColText;
            _tempsLabel.Location = new Point(0, 0);
            listPanel.Controls.Add(_tempsLabel);

            _status = new Label();
            _status.AutoSize = true;
            _status.ForeColor = ColSub;
            _status.Font = new Font(UiFont, 8f);
            _status.Location = new Point(margin, ClientSize.Height - 20);
            Controls.Add(_status);

            Label author = new Label();
            author.Text = "© 2026 Sam Sample";
            author.AutoSize = true;
            author.ForeColor = ColSub;
            author.Font = new Font(UiFont, 8f);
            // Right-aligned by subtracting PreferredWidth, which is measured from the text and
            // font set above, so those must be assigned before this line.
            author.Location = new Point(ClientSize.Width - margin - author.PreferredWidth, ClientSize.Height - 20);
            Controls.Add(author);
        }

        /// <summary>
        /// Builds one card at (x, y) with a colour stripe, a tag, a name, three metric columns and
        /// an optional load bar. It then moves the caller's y down by the card height plus 12, so
        /// the next card lands below this one.
        /// </summary>
        private MetricCard MakeCard(string tag, string name, Color accent, int x, ref int y, int width, bool hasBar)
        {
            MetricCard c = new MetricCard();
            c.Accent = accent;

            Panel card = new Panel();
            card.Location = new Point(x, y);
            card.Size = new Size(width, 118);
            card.BackColor = ColCard;
            Controls.Add(card);
            c.Root = card;

            Panel stripe = new Panel();
            stripe.BackColor = accent;
            stripe.Location = new Point(0, 0);
            stripe.Size = new Size(4, card.Height);
            card.Controls.Add(stripe);

            Label tagLbl = new Label();
            tagLbl.Text = tag;
            tagLbl.Font = new Font(UiFont, 9f, FontStyle.Bold);
            tagLbl.ForeColor = accent;
            tagLbl.AutoSize = true;
            tagLbl.Location = new Point(16, 10);
            card.Controls.Add(tagLbl);

            Label nameLbl = new Label();
            nameLbl.Text = name;
            nameLbl.Font = new Font(UiFont, 9f);
            nameLbl.ForeColor = ColSub;
            nameLbl.AutoSize = true;
            // Long hardware names wrap inside the card instead of running past its right edge.
            nameLbl.MaximumSize = new Size(width - 70, 0);
            nameLbl.Location = new Point(58, 11);
            card.Controls.Add(nameLbl);
            c.Header = nameLbl;

            // Splits the inner width into three equal columns. With width 440, colW is (440-24)/3
            // = 138, so the columns start at x 16, 154 and 292.
            int colW = (width - 24) / 3;
            c.UsageValue = AddMetric(card, "Usage", 16, colW);
            // The RAM card's middle column holds the WMI module speed rather than a clock sensor,
            // so its caption differs.
            c.ClockValue = AddMetric(card, tag == "RAM" ? "Speed" : "Clock", 16 + colW, colW);
            c.TempValue = AddMetric(card, "Temp", 16 + colW * 2, colW);

            if (hasBar)
            {
                Panel track = new Panel();
                track.BackColor = ColTrack;
                track.Location = new Point(16, 100);
                track.Size = new Size(width - 32, 6);
                card.Controls.Add(track);
                c.BarTrack = track;

                Panel fill = new Panel();
                fill.BackColor = accent;
                fill.Location = new Point(0, 0);
                // The fill starts at zero width inside the track. SetCard later resizes it to the
                // load percentage.
                fill.Size = new Size(0, 6);
                track.Controls.Add(fill);
                c.BarFill = fill;
            }

            y += card.Height + 12;
            return c;
        }

        /// <summary>
        /// Adds an upper-case caption at y 44 and a large value label at y 58 in one column, and
        /// returns the value label. That label shows a dash until the first SetCard.
        /// </summary>
        private Label AddMetric(Panel parent, string caption, int x, int colW)
        {
            Label cap = new Label();
            cap.Text = caption.ToUpper(CultureInfo.InvariantCulture);
            cap.Font = new Font(UiFont, 7.5f);
            cap.ForeColor = ColSub;
            cap.AutoSize = true;
            cap.Location = new Point(x, 44);
            parent.Controls.Add(cap);

            Label val = new Label();
            val.Text = "—";
            val.Font = new Font(UiFont, 14f, FontStyle.Bold);
            val.ForeColor = ColText;
            val.AutoSize = true;
            val.Location = new Point(x - 1, 58);
            parent.Controls.Add(val);
            return val;
        }

        /// <summary>
        /// Runs once at startup. Tick also rewrites the GPU header on every pass, while the CPU
        /// header keeps the name found here.
        /// </summary>
        private void DiscoverNames()
        {
            IHardware cpu = FindHardware(HardwareType.CPU);
            if (cpu != null) _cpuName = cpu.Name;

            IHardware gpu = FindGpu();
            if (gpu != null) _gpuName = gpu.Name;
        }

        /// <summary>
        /// Stops the timer while the user drags or resizes the window and restarts it afterwards,
        /// so polling pauses during the move. Every message still goes on to the base handler, so
        /// normal moving works.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_ENTERSIZEMOVE = 0x231;
            const int WM_EXITSIZEMOVE = 0x232;

            if (m.Msg == WM_ENTERSIZEMOVE)
            {
                _timer.Stop();
            }
            else if (m.Msg == WM_EXITSIZEMOVE)
            {
                _timer.Start();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Refreshes the sensors, then fills each card whose hardware exists. A card whose hardware
        /// is missing keeps its previous text. Each metric tries an exact sensor name first and
        /// otherwise falls back to the largest value of that type.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            _computer.Accept(_visitor);

            IHardware cpu = FindHardware(HardwareType.CPU);
            IHardware gpu = FindGpu();
            IHardware ram = FindHardware(HardwareType.RAM);

            if (cpu != null)
            {
                // Without a "CPU Total" sensor, the highest load sensor is used, and that may
                // belong to a single core.
                float? load = Named(cpu, SensorType.Load, "CPU Total") ?? MaxOf(cpu, SensorType.Load);
                float? clock = MaxClock(cpu);
                float? temp = CpuTemp(cpu);
                SetCard(_cpu, Pct(load), Mhz(clock), Deg(temp), load);
            }
            if (gpu != null)
            {
                _gpu.Header.Text = gpu.Name;
                float? load = Named(gpu, SensorType.Load, "GPU Core") ?? MaxOf(gpu, SensorType.Load);
                float? clock = Named(gpu, SensorType.Clock, "GPU Core") ?? MaxOf(gpu, SensorType.Clock);
                float? temp = Named(gpu, SensorType.Temperature, "GPU Core") ?? MaxOf(gpu, SensorType.Temperature);
                SetCard(_gpu, Pct(load), Mhz(clock), Deg(temp), load);
            }
            if (ram != null)
            {
                // Both Data readings must exist for this path. For example, used 3.0 and available
                // 1.0 give a total of 4.0, 75 % and a header of "3.0 / 4.0 GB". A zero total
                // leaves pct null, so the Memory load sensor is tried instead.
                float? used = Named(ram, SensorType.Data, "Used Memory");
                float? avail = Named(ram, SensorType.Data, "Available Memory");
                float? pct = null;
                if (used.HasValue && avail.HasValue)
                {
                    float total = used.Value + avail.Value;
                    if (total > 0) pct = used.Value / total * 100f;
                    _ram.Header.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.0} / {1:0.0} GB", used.Value, total);
                }
                if (!pct.HasValue)
                {
                    pct = Named(ram, SensorType.Load, "Memory");
                }
                // The temperature written here as a dash is replaced on the next line by the
                // hottest RAM sensor, or by a dash again when none has a value.
                SetCard(_ram, Pct(pct), _ramSpeed == "" ? "—" : _ramSpeed, "—", pct);

                _ram.TempValue.Text = Deg(MaxOf(ram, SensorType.Temperature));
            }

            _tempsLabel.Text = BuildTempList();
            _status.Text = "Updated " + DateTime.Now.ToString("HH:mm:ss") + "   -   refresh 1s   -   OHM 0.8.0";
        }

        /// <summary>
        /// Writes the three texts and, when the card has a bar, sizes the fill to loadPct clamped
        /// to 0..100, with null treated as 0. For example, a 408-pixel track at 37.5 % gives a fill
        /// of (int)(408 * 0.375) = 153 pixels.
        /// </summary>
        private void SetCard(MetricCard c, string usage, string mid, string temp, float? loadPct)
        {
            c.UsageValue.Text = usage;
            c.ClockValue.Text = mid;
            c.TempValue.Text = temp;
            if (c.BarFill != null && c.BarTrack != null)
            {
                float p = loadPct ?? 0f;
                if (p < 0f) p = 0f;
                if (p > 100f) p = 100f;
                c.BarFill.Width = (int)(c.BarTrack.Width * (p / 100f));
            }
        }

        /// <summary>
        /// Gathers the temperature sensors depth-first across all hardware and sub-hardware, then
        /// prints them under hardware-name headings with a blank line between groups. A heading
        /// appears only when the name differs from the previous sensor's, so two items with the
        /// same name in a row share one. Sensor names are cut to 26 characters and padded to 27,
        /// and values are right-aligned in 9 columns so they line up in the monospace font. A
        /// sensor with no value shows a dash.
        /// </summary>
        private string BuildTempList()
        {
            var all = new List<ISensor>();
            foreach (IHardware root in _computer.Hardware)
                CollectTemps(root, all);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string lastHw = null;
            foreach (ISensor s in all)
            {
                string hw = s.Hardware.Name;
                if (hw != lastHw)
                {
                    if (lastHw != null) sb.AppendLine();
                    sb.AppendLine(hw);
                    lastHw = hw;
                }
                string val = s.Value.HasValue ? s.Value.Value.ToString("0.0", CultureInfo.InvariantCulture) + " °C" : "  —";
                string name = s.Name;
                if (name.Length > 26) name = name.Substring(0, 26);
                sb.AppendLine("   " + name.PadRight(27) + val.PadLeft(9));
            }
            if (all.Count == 0)
                return "No temperature sensors reported.\r\n\r\nOn a retro PC this usually means the\r\nchip isn't in Open Hardware Monitor's\r\ndatabase, or the app needs to run as\r\nAdministrator.";
            return sb.ToString();
        }

        private void CollectTemps(IHardware hw, List<ISensor> outList)
        {
            foreach (ISensor s in hw.Sensors)
                if (s.SensorType == SensorType.Temperature)
                    outList.Add(s);
            foreach (IHardware sub in hw.SubHardware)
                CollectTemps(sub, outList);
        }

        /// <summary>
        /// Returns the first top-level hardware of the given type in enumeration order, or null.
        /// Sub-hardware is not searched.
        /// </summary>
        private IHardware FindHardware(HardwareType t)
        {
            foreach (IHardware hw in _computer.Hardware)
                if (hw.HardwareType == t) return hw;
            return null;
        }

        /// <summary>
        /// Prefers Nvidia (score 2) over ATI (score 1). The strict greater-than keeps the first of
        /// several devices with the same score, and the result is null when neither type is
        /// present.
        /// </summary>
        private IHardware FindGpu()
        {
            IHardware found = null;
            int bestScore = -1;
            foreach (IHardware hw in _computer.Hardware)
            {
                int score;
                switch (hw.HardwareType)
                {
                    case HardwareType.GpuNvidia: score = 2; break;
                    case HardwareType.GpuAti: score = 1; break;
                    default: continue;
                }
                if (score > bestScore)
                {
                    bestScore = score;
                    found = hw;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the first sensor with the given type, the exact case-sensitive name and a value.
        /// A sensor with a matching name but no value is skipped, and the search goes on.
        /// </summary>
        private static float? Named(IHardware hw, SensorType type, string name)
        {
            foreach (ISensor s in hw.Sensors)
                if (s.SensorType == type && s.Name == name && s.Value.HasValue)
                    return s.Value.Value;
            return null;
        }

        /// <summary>
        /// Returns the largest value of the given type, ignoring sensors without a value, or null
        /// when there are none.
        /// </summary>
        private static float? MaxOf(IHardware hw, SensorType type)
        {
            float? best = null;
            foreach (ISensor s in hw.Sensors)
                if (s.SensorType == type && s.Value.HasValue)
                    if (!best.HasValue || s.Value.Value > best.Value)
                        best = s.Value.Value;
            return best;
        }

        /// <summary>
        /// Works like MaxOf for clocks but skips any sensor whose name contains "Bus" in any case.
        /// For example, readings of 100 (a bus clock), 3400 and 3600 yield 3600.
        /// </summary>
        private static float? MaxClock(IHardware hw)
        {
            float? best = null;
            foreach (ISensor s in hw.Sensors)
                if (s.SensorType == SensorType.Clock
                    && s.Value.HasValue
                    && s.Name.IndexOf("Bus", StringComparison.OrdinalIgnoreCase) < 0)
                    if (!best.HasValue || s.Value.Value > best.Value)
                        best = s.Value.Value;
            return best;
        }

        /// <summary>
        /// Tries three steps in order: the exact "CPU Package" sensor, then the first temperature
        /// whose name contains "Package", then the hottest temperature sensor.
        /// </summary>
        private static float? CpuTemp(IHardware hw)
        {
            float? named = Named(hw, SensorType.Temperature, "CPU Package");
            if (named.HasValue) return named;
            foreach (ISensor s in hw.Sensors)
                if (s.SensorType == SensorType.Temperature
                    && s.Name.IndexOf("Package", StringComparison.OrdinalIgnoreCase) >= 0
                    && s.Value.HasValue)
                    return s.Value.Value;
            return MaxOf(hw, SensorType.Temperature);
        }

        /// <summary>
        /// The float is passed to Math.Round(double), which rounds halves to even, so 42.5 shows as
        /// 42 and 43.5 as 44. Null shows a dash.
        /// </summary>
        private static string Pct(float? v) { return v.HasValue ? Math.Round(v.Value).ToString(CultureInfo.InvariantCulture) + " %" : "—"; }
        private static string Mhz(float? v) { return v.HasValue ? Math.Round(v.Value).ToString(CultureInfo.InvariantCulture) + " MHz" : "—"; }
        private static string Deg(float? v) { return v.HasValue ? Math.Round(v.Value).ToString(CultureInfo.InvariantCulture) + " °C" : "—"; }

        /// <summary>
        /// Returns the highest module speed as "N MHz". For each module it uses
        /// ConfiguredClockSpeed when that is present and non-zero, and otherwise Speed. An
        /// exception while reading ConfiguredClockSpeed only falls back to Speed. Any other
        /// failure, or no positive speed, returns an empty string.
        /// </summary>
        private static string ReadRamSpeed()
        {
            try
            {
                uint best = 0;
                using (System.Management.ManagementObjectSearcher q =
                    new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                {
                    foreach (System.Management.ManagementBaseObject module in q.Get())
                    {
                        uint speed = 0;
                        object configured = null;
                        try { configured = module["ConfiguredClockSpeed"]; } catch { }
                        object fallback = module["Speed"];
                        if (configured != null) speed = Convert.ToUInt32(configured);
                        if (speed == 0 && fallback != null) speed = Convert.ToUInt32(fallback);
                        if (speed > best) best = speed;
                    }
                }
                if (best > 0)
                    return best.ToString(CultureInfo.InvariantCulture) + " MHz";
            }
            catch { }
            return "";
        }
    }
}
