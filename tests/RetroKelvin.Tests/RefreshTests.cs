/*
 * Checks the form's timer-driven refresh. Rewritten readings must appear on the cards, in the
 * temperature list and in the status line. While the window is being moved or sized, refreshing is
 * held until the move ends.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace RetroKelvin.Tests
{
    public class RefreshTests : WindowTest
    {
        /// <summary>
        /// This is the parent for the SuperIO lines; without it, the stub would reject "Board &gt;
        /// IT8705F" as having an unknown parent.
        /// </summary>
        private const string Board = "Mainboard | Board | Temperature | Chipset | 30";

        [Fact]
        public void ChangedReadingsShowAfterTheTimerFires()
        {
            MainForm f = Open("CPU | K6-2 | Load | CPU Total | 10", Board, "SuperIO | Board > IT8705F | Temperature | System | 40");
            string before = Status(f);

            Write("CPU | K6-2 | Load | CPU Total | 90", Board, "SuperIO | Board > IT8705F | Temperature | System | 41");
            // Pumps window messages until usage reads 90 % or 5 s pass. The asserts below then
            // fail if the timer never fired.
            Pump(delegate { return Next(f, "CPU", "USAGE") == "90 %"; }, 5);

            Assert.Equal("90 %", Next(f, "CPU", "USAGE"));
            Assert.Contains("41.0 °C", TempList(f));
            Assert.Matches(@"^Updated \d\d:\d\d:\d\d ", Status(f));
            Assert.NotEqual(before, Status(f));
        }

        /// <summary>
        /// Exposes the protected WndProc so the test can deliver move messages without a real drag.
        /// </summary>
        private class MovingForm : MainForm
        {
            public void Send(int msg)
            {
                Message m = Message.Create(Handle, msg, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
            }
        }

        [Fact]
        public void MovingTheWindowPausesTheRefresh()
        {
            Write("CPU | K6-2 | Load | CPU Total | 10");
            MovingForm f = Shown(new MovingForm());

            f.Send(0x231); // WM_ENTERSIZEMOVE
            Write("CPU | K6-2 | Load | CPU Total | 90");
            // Waits the full 1.6 s with no early exit, giving the timer time to fire while the
            // move is still in progress.
            Pump(delegate { return false; }, 1.6);
            Assert.Equal("10 %", Next(f, "CPU", "USAGE"));

            f.Send(0x232); // WM_EXITSIZEMOVE
            Pump(delegate { return Next(f, "CPU", "USAGE") == "90 %"; }, 3);
            Assert.Equal("90 %", Next(f, "CPU", "USAGE"));
        }
    }
}
