/*
 * Checks which sensor each of MainForm's CPU, GPU and RAM cards picks when several could fit, how
 * values are rounded and formatted, and how wide a card's load bar fill is. Each test writes
 * readings lines through the WindowTest helpers and opens the real form. It then reads either the
 * label that follows a caption (Next) or the fill and track widths (Bar), so the tests depend on
 * the order in which controls are added to each card.
 */
using Xunit;

namespace RetroKelvin.Tests
{
    public class CardTests : WindowTest
    {
        [Theory]
        // "CPU Total" beats the busiest core and "CPU Package" any other package or hotter sensor.
        [InlineData("CPU | K6-2 | Load | CPU Total | 42.4\nCPU | K6-2 | Temperature | Die Package | 65\nCPU | K6-2 | Temperature | CPU Package | 55", "42 %", "55 °C", 42.4f)]
        // A "CPU Total" without a value is skipped: the busiest core; a name with "Package" beats the hottest.
        [InlineData("CPU | K6-2 | Load | CPU Total | -\nCPU | K6-2 | Temperature | Die Package | 65", "60 %", "65 °C", 60f)]
        [InlineData("", "60 %", "70 °C", 60f)]
        public void CpuCardShowsNameUsageClockTemperatureAndBar(string extra, string usage, string temp, float load)
        {
            // The base lines give two cores at 60 and 20 %, a Core #1 clock of 450.2 and a Core #1
            // temperature of 70, which the empty case sees alone. In the other cases, extra adds
            // sensors that should win over these. An empty extra leaves a trailing blank line,
            // which ReadFile skips.
            MainForm f = Open(("CPU | K6-2 | Load | CPU Core #1 | 60\nCPU | K6-2 | Load | CPU Core #2 | 20\n"
                + "CPU | K6-2 | Clock | CPU Core #1 | 450.2\nCPU | K6-2 | Clock | Bus Speed | 500\n"
                + "CPU | K6-2 | Temperature | Core #1 | 70\n" + extra).Split('\n'));

            Assert.Equal("K6-2", Next(f, "CPU", "CPU"));
            Assert.Equal(usage, Next(f, "CPU", "USAGE"));
            // In every case the clock comes from CPU Core #1 (450.2 shown as 450), never from the
            // 500 MHz Bus Speed.
            Assert.Equal("450 MHz", Next(f, "CPU", "CLOCK"));
            Assert.Equal(temp, Next(f, "CPU", "TEMP"));
            int[] bar = Bar(f, "CPU");
            // The bar uses the unrounded load, truncated to whole pixels, while the label shows
            // the rounded value. For example, a 200 px track at 42.4 % gives 200 * 0.424 = 84.8,
            // so the fill is 84 px.
            Assert.Equal((int)(bar[1] * (load / 100f)), bar[0]);
        }

        [Theory]
        [InlineData("GpuNvidia | Riva TNT2 | Load | GPU Core | 30\nGpuNvidia | Riva TNT2 | Clock | GPU Core | 150\nGpuNvidia | Riva TNT2 | Temperature | GPU Core | 50", "30 %", "150 MHz", "50 °C")]
        [InlineData("", "50 %", "183 MHz", "58 °C")]
        public void GpuCardPrefersNvidiaAndItsGpuCoreSensors(string core, string usage, string clock, string temp)
        {
            // The ATI card carries GPU Core sensors at 90 and 95, yet neither case shows them, so
            // the Nvidia card is chosen even without matching sensor names. When the core lines
            // are left out, the Nvidia card's other sensors of each type are used.
            MainForm f = Open(("GpuAti | Rage 128 | Load | GPU Core | 90\nGpuAti | Rage 128 | Temperature | GPU Core | 95\n"
                + "GpuNvidia | Riva TNT2 | Load | GPU Video Engine | 50\nGpuNvidia | Riva TNT2 | Clock | GPU Memory | 183\n"
                + "GpuNvidia | Riva TNT2 | Temperature | GPU Hot Spot | 58\n" + core).Split('\n'));

            Assert.Equal("Riva TNT2", Next(f, "GPU", "GPU"));
            Assert.Equal(usage, Next(f, "GPU", "USAGE"));
            Assert.Equal(clock, Next(f, "GPU", "CLOCK"));
            Assert.Equal(temp, Next(f, "GPU", "TEMP"));
        }

        [Fact]
        public void RamCardShowsUsedOfTotalOrTheMemoryLoad()
        {
            MainForm f = Open("RAM | SDRAM | Data | Used Memory | 6.0", "RAM | SDRAM | Data | Available Memory | 2.0",
                "RAM | SDRAM | Load | Memory | 33", "RAM | SDRAM | Temperature | DIMM 1 | 35", "RAM | SDRAM | Temperature | DIMM 2 | 41");
            // The total is used plus available, 6.0 + 2.0 = 8.0 GB. Usage is 6.0 / 8.0 = 75 %,
            // which takes precedence over the 33 % Load sensor. The temperature is the hotter of
            // the two DIMMs.
            Assert.Equal("6.0 / 8.0 GB", Next(f, "RAM", "RAM"));
            Assert.Equal("75 %", Next(f, "RAM", "USAGE"));
            // WMI only answers on Windows.
            Assert.Equal("—", Next(f, "RAM", "SPEED"));
            Assert.Equal("41 °C", Next(f, "RAM", "TEMP"));

            // With no Available Memory line the total is unknown, so usage falls back to the Load
            // sensor.
            f = Open("RAM | SDRAM | Data | Used Memory | 6.0", "RAM | SDRAM | Load | Memory | 33");
            Assert.Equal("33 %", Next(f, "RAM", "USAGE"));
        }

        [Fact]
        public void BarClampsToTheTrackAndEmptiesWithoutALoad()
        {
            // A load of 150 lies above the track and -5 below it, while "-" leaves the RAM load
            // with no value at all.
            Write("CPU | K6-2 | Load | CPU Total | 150", "GpuAti | Rage 128 | Load | GPU Core | -5",
                "RAM | SDRAM | Load | Memory | -");
            // Read before Show: Mono widens a shown 0 px panel to 1 px.
            MainForm f = new MainForm();
            Assert.Equal(Bar(f, "CPU")[1], Bar(f, "CPU")[0]);
            Assert.Equal(0, Bar(f, "GPU")[0]);
            Assert.Equal(0, Bar(f, "RAM")[0]);
            Assert.Equal("—", Next(f, "RAM", "USAGE"));
            // The form is registered only after the widths have been read, so Dispose still closes
            // it.
            Shown(f);
        }

        [Fact]
        public void ValuesRoundHalfToEven()
        {
            MainForm f = Open("CPU | K6-2 | Load | CPU Total | 2.5", "CPU | K6-2 | Clock | CPU Core #1 | 3.5",
                "CPU | K6-2 | Temperature | CPU Package | 2.5");
            // 2.5 rounds down to 2 and 3.5 up to 4, each to its even neighbour. Rounding away from
            // zero would give 3 and 4.
            Assert.Equal("2 %", Next(f, "CPU", "USAGE"));
            Assert.Equal("4 MHz", Next(f, "CPU", "CLOCK"));
            Assert.Equal("2 °C", Next(f, "CPU", "TEMP"));
        }
    }
}
