/*
 * Checks the text of the temperature list. Each piece of hardware with temperatures gets a
 * heading, followed by its sensors indented with right-aligned values. A form with no
 * temperatures, or with no readings file at all, shows a fixed message instead.
 */
using System;
using Xunit;

namespace RetroKelvin.Tests
{
    public class TemperatureListTests : WindowTest
    {
        [Fact]
        public void ListsEveryTemperatureUnderItsHardware()
        {
            MainForm f = Open("CPU | K6-2 | Load | CPU Total | 10", "CPU | K6-2 | Temperature | CPU Package | 55",
                "Mainboard | Board | Temperature | A very long chipset sensor name | -",
                "SuperIO | Board > IT8705F | Temperature | System | 31.25");
            // The CPU's load line is left out of the list. A long sensor name is cut to fit its
            // column, a missing value shows as "—", and 31.25 is shown with one decimal as 31.3.
            // The SuperIO child appears under its own name after Board.
            string[] expected =
            {
                "K6-2",
                "   CPU Package                  55.0 °C",
                "",
                "Board",
                "   A very long chipset sensor         —",
                "",
                "IT8705F",
                "   System                       31.3 °C",
                ""
            };
            Assert.Equal(string.Join(Environment.NewLine, expected), TempList(f));
        }

        [Fact]
        public void SaysSoWhenThereAreNoTemperatures()
        {
            MainForm f = Open("CPU | K6-2 | Load | CPU Total | 10");
            Assert.StartsWith("No temperature sensors reported.", TempList(f));

            // With OHM_SENSORS unset, the stub reports no hardware, so the CPU card's name label
            // keeps the placeholder "CPU".
            Environment.SetEnvironmentVariable("OHM_SENSORS", null);
            f = Shown(new MainForm());
            Assert.StartsWith("No temperature sensors reported.", TempList(f));
            Assert.Equal("CPU", Next(f, "CPU", "CPU"));
        }
    }
}
