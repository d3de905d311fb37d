/*
 * Checks how the backward-compatible launch strategy turns legacy application IDs into launch
 * paths. The tests write product keys under the vendor prefix in the 32-bit view of the
 * local-machine registry and read them back through LookupAppParameter. Set writes one value per
 * call. xUnit calls Dispose after each test, and Dispose deletes every listed product tree and the
 * applications entry, so no test sees keys from another.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NationalInstruments.Internal.Uixml;
using Xunit;
using Strategy = NationalInstruments.Devmon.BackwardCompatibleLaunchStrategy;

namespace NationalInstruments.Devmon.Tests
{
    [Collection("Devmon")]
    public class LegacyApplicationTests : IDisposable
    {
        private const string Vendor = @"Software\National Instruments\";
        /// <summary>
        /// Dispose deletes only these trees, so any product a test writes under must be listed
        /// here.
        /// </summary>
        private static readonly string[] Products =
        {
            "LabVIEW", "Measurement & Automation Explorer", "SignalExpress", "NI-DAQ", "Sound and Vibration Assistant", "NI-DAQmx"
        };
        /// <summary>
        /// A new strategy is created for each test instance, so no state carries from one test to
        /// the next.
        /// </summary>
        private readonly Strategy _strategy = new Strategy();

        [Fact]
        public void LegacyIDsMapToTheirRegistryCommandsWhenTheBaseFindsNone()
        {
            Set(@"LabVIEW\CurrentVersion", "Path", "/opt/labview");
            Set(@"Measurement & Automation Explorer\", "Command", "/opt/max/max.exe");
            Set(@"NI-DAQ\CurrentVersion", "Path", "/opt/daq");
            Set(@"Sound and Vibration Assistant\", "ExePath", "/opt/sva");
            // The ELVISmx launcher lives under the NI-DAQmx tree, so Dispose also removes it
            // through the NI-DAQmx entry.
            Set(@"NI-DAQmx\nidevmon\customApps\NI ELVISmx Instrument Launcher", "Path", "/opt/elvis/launcher.exe");
            // SignalExpress's own path only tells that it is installed.
            Assert.Null(Lookup(Strategy.LegacySignalExpressGUID));
            // With SignalExpress marked as installed, the SignalExpress ID resolves to the cDAQ
            // GUI under the NI-DAQ path, as checked below.
            Set(@"SignalExpress\", "Path", "/opt/signalexpress");

            Assert.Equal(Path.Combine("/opt/labview", "LabVIEW.exe"), Lookup(Strategy.LegacyLV32GUID));
            Assert.Equal(Path.Combine("/opt/labview", "LabVIEW.exe"), Lookup(Strategy.LegacyLV64GUID));
            Assert.Equal("/opt/max/max.exe", Lookup(Strategy.LegacyMaxGUID));
            Assert.Equal(Path.Combine("/opt/daq", @"HWConfig\cDAQGUI.exe"), Lookup(Strategy.LegacySignalExpressGUID));
            Assert.Equal(Path.Combine("/opt/sva", "SVAssistant.exe"), Lookup(Strategy.LegacySvaGUID));
            // The test panel resolves to a bare file name, and no registry value was written for
            // it.
            Assert.Equal("nidmfpan.exe", Lookup(Strategy.LegacyTestPanel));
            Assert.Equal("/opt/elvis/launcher.exe", Lookup(Strategy.LegacyELVISmxInstrumentLauncherGUID));
            Assert.Null(Lookup("{00000000-0000-0000-0000-000000000000}"));
            // Only the Path parameter is mapped, so MAX gives no Arguments even though its Command
            // value is set.
            Assert.Null(_strategy.LookupAppParameter(Strategy.LegacyMaxGUID, "Arguments"));
        }

        [Fact]
        public void TheBaseLookupWins()
        {
            Set(@"Measurement & Automation Explorer\", "Command", "/opt/max/max.exe");
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // This entry sits under the applications key that the base strategy reads. Its
                // Path must take priority over the legacy Command written above.
                machine.CreateSubKey(RegistryLaunchStrategy.ApplicationsKey + Strategy.LegacyMaxGUID).SetValue("Path", "/opt/own/max.exe");
            }

            Assert.Equal("/opt/own/max.exe", Lookup(Strategy.LegacyMaxGUID));
        }

        [Fact]
        public void TheTestPanelIsAValidPathOnlyWhileDaqIsInstalled()
        {
            // No NI-DAQmx key exists yet, so the test-panel path is rejected.
            Assert.False(_strategy.IsValidPath(Strategy.LegacyTestPanelPath));
            Set(@"NI-DAQmx\CurrentVersion", "Path", "/opt/daqmx");

            Assert.True(_strategy.IsValidPath(Strategy.LegacyTestPanelPath));
            // Validity is tied to the test-panel constant itself: a file path inside the DAQmx
            // folder is still rejected.
            Assert.False(_strategy.IsValidPath("/opt/daqmx/nidmfpan.exe"));
        }

        public void Dispose()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                foreach (var product in Products)
                {
                    // Deleted with the trailing backslash that some keys are written and read with:
                    // Mono's registry keeps a stale open key when the names differ.
                    machine.DeleteSubKeyTree(Vendor + product + @"\", false);
                }
                // This removes the applications entry that TheBaseLookupWins writes.
                machine.DeleteSubKeyTree(RegistryLaunchStrategy.ApplicationsKey + Strategy.LegacyMaxGUID, false);
            }
        }

        private string Lookup(string appID)
        {
            // Every lookup in these tests asks for the Path parameter only.
            return _strategy.LookupAppParameter(appID, "Path");
        }

        private static void Set(string key, string name, string value)
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // CreateSubKey opens the key if it exists and creates the missing parts of the
                // path if not, so nested product keys need no setup.
                machine.CreateSubKey(Vendor + key).SetValue(name, value);
            }
        }
    }
}
