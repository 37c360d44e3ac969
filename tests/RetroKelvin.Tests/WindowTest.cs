using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test sets the process-wide OHM_SENSORS and drives WinForms, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RetroKelvin.Tests
{
    /// <summary>
    /// Builds the real MainForm against a readings file the test writes, and reads what the window
    /// shows through its Controls.
    /// </summary>
    public abstract class WindowTest : IDisposable
    {
        protected readonly string ReadingsFile = Path.GetTempFileName();
        private readonly List<Form> _forms = new List<Form>();

        protected void Write(params string[] lines)
        {
            File.WriteAllLines(ReadingsFile, lines);
            Environment.SetEnvironmentVariable("OHM_SENSORS", ReadingsFile);
        }

        internal MainForm Open(params string[] lines)
        {
            Write(lines);
            return Shown(new MainForm());
        }

        /// <summary>
        /// Shown so that Dispose can close it, which stops its timer.
        /// </summary>
        protected T Shown<T>(T form) where T : Form
        {
            _forms.Add(form);
            form.Show();
            return form;
        }

        public void Dispose()
        {
            foreach (Form f in _forms) f.Close();
            Environment.SetEnvironmentVariable("OHM_SENSORS", null);
            File.Delete(ReadingsFile);
        }

        protected static Panel Card(Form f, string tag)
        {
            return f.Controls.OfType<Panel>().First(p => p.Controls.OfType<Label>().Any(l => l.Text == tag));
        }

        /// <summary>
        /// The name label follows the tag label, and each value label its caption.
        /// </summary>
        protected static string Next(Form f, string tag, string label)
        {
            Panel card = Card(f, tag);
            return card.Controls[card.Controls.IndexOf(card.Controls.OfType<Label>().First(l => l.Text == label)) + 1].Text;
        }

        /// <summary>
        /// The fill's width and the track's, the track being the card's one panel with a child.
        /// </summary>
        protected static int[] Bar(Form f, string tag)
        {
            Panel track = Card(f, tag).Controls.OfType<Panel>().First(p => p.Controls.Count > 0);
            return new int[] { track.Controls[0].Width, track.Width };
        }

        protected static string TempList(Form f)
        {
            return f.Controls.OfType<Panel>().First(p => p.AutoScroll).Controls[0].Text;
        }

        protected static string Status(Form f)
        {
            return f.Controls.OfType<Label>().First(l => l.Text.StartsWith("Updated ")).Text;
        }

        protected static void Pump(Func<bool> done, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
