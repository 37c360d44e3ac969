/*
 * Checks two start-up behaviours. A malformed readings line must abort opening the form with an
 * error that names the line. The executable must also embed the OHM library and the icon, and hand
 * the library back from its assembly resolver.
 */
using System;
using System.Reflection;
using Xunit;

namespace RetroKelvin.Tests
{
    public class ProgramTests : WindowTest
    {
        [Fact]
        public void BadReadingsLineStopsTheStartNamingTheLine()
        {
            // The first line is a comment and the second is valid, so only the value "lots" on the
            // third line fails.
            Exception ex = Assert.ThrowsAny<Exception>(delegate { Open("# K6-2", "CPU | K6-2 | Load | CPU Total | 5", "CPU | K6-2 | Load | CPU Total | lots"); });
            Assert.Contains("line 3", ex.Message);
        }

        [Fact]
        public void ExeCarriesTheLibraryAndItsResolverHandsItBack()
        {
            Assembly exe = typeof(MainForm).Assembly;
            Assert.Contains("RetroKelvin.Embedded.OpenHardwareMonitorLib.dll", exe.GetManifestResourceNames());
            Assert.Contains("RetroKelvin.appicon.ico", exe.GetManifestResourceNames());

            MethodInfo resolve = exe.GetType("RetroKelvin.Program").GetMethod("ResolveEmbedded", BindingFlags.NonPublic | BindingFlags.Static);
            // The test expects the library back for a request carrying Version 9.9.0.0. An unknown
            // name must give null, which tells the runtime this handler does not supply that
            // assembly.
            Assembly lib = (Assembly)resolve.Invoke(null, new object[] { null, new ResolveEventArgs("OpenHardwareMonitorLib, Version=9.9.0.0, Culture=neutral, PublicKeyToken=null") });
            Assert.Equal("OpenHardwareMonitorLib", lib.GetName().Name);
            Assert.Null(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("NoSuchLibrary") }));
        }
    }
}
