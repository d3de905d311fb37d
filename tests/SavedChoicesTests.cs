/*
 * Exercises the settings singleton that stores choices per device, such as a saved command or
 * do-nothing, along with global notification and startup options. The tests check both the events
 * it raises and what survives a reload. Every test starts from ResetSettings and works on the
 * fixture's Dev1, which is keyed by model number 100 and serial S1. Record captures
 * DeviceSettingsChanged as "model serial" strings while one action runs. ReloadSettings shows that
 * a value was written to the stored settings and not only held in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using NationalInstruments.SystemApi;
using Xunit;

namespace NationalInstruments.Devmon.Tests
{
    [Collection("Devmon")]
    public class SavedChoicesTests
    {
        private readonly DevmonFixture _fixture;
        private readonly DeviceViewModel _device;
        /// <summary>
        /// Instance is one shared object for all tests, which is why each constructor resets the
        /// settings before using it.
        /// </summary>
        private readonly SettingsManager _settings = SettingsManager.Instance;

        public SavedChoicesTests(DevmonFixture fixture)
        {
            _fixture = fixture;
            DevmonFixture.ResetSettings();
            _device = fixture.Device("Dev1");
        }

        [Fact]
        public void AlwaysRunIsReadBackFromTheStoredSettingsAndOutlastsTheDefault()
        {
            _settings.SetDeviceSavedCommand(_device, "demo.configure", "Configure", false);
            DevmonFixture.ReloadSettings();
            // Loading the definition would normally save its default command. Here the reloaded
            // choice must stay in place instead of being replaced by demo.documentation.
            _device.BeginLoadItemDefinition(null);

            Assert.Equal("demo.configure", _device.SavedCommandID);
            Assert.Equal("Configure", _device.SavedCommandName);
        }

        [Fact]
        public void AlwaysDoNothingMutesTheDeviceAndNoDefaultComesBack()
        {
            // The definition's default is saved first, so the switch below has a command to
            // replace.
            _device.BeginLoadItemDefinition(null);
            var changed = new List<string>();
            _device.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            _settings.SetShouldDevicePreventNotifications(_device, true);
            Assert.True(_device.PreventNotifications);
            // Muting replaces the saved command with an empty ID and the do-nothing name, and the
            // view model announces that HasSavedCommand changed.
            Assert.Equal(string.Empty, _device.SavedCommandID);
            Assert.Equal(StringLibrary.DoNothing, _device.SavedCommandName);
            Assert.Contains("HasSavedCommand", changed);

            _settings.SetShouldDevicePreventNotifications(_device, false);
            // Loading the definition again after unmuting does not bring back the default command.
            _device.BeginLoadItemDefinition(null);
            Assert.False(_device.HasSavedCommand);
        }

        [Fact]
        public void RemovingTheActionClearsItAndNoDefaultComesBack()
        {
            _device.BeginLoadItemDefinition(null);
            var changed = Record(() => _settings.RemoveSavedCommand(_device.ModelNumber, _device.Serial));
            _device.BeginLoadItemDefinition(null);

            // One removal raises exactly one event for model 100 and serial S1.
            Assert.Equal(new[] { "100 S1" }, changed);
            Assert.False(_device.HasSavedCommand);
        }

        [Fact]
        public void ResetAllRemovesEveryEntryAndRaisesAChangeForEach()
        {
            // A second device, model 7 with serial X, gives the reset a second entry to remove.
            var other = new DeviceViewModel(new PropertyBag { [AttributeTag.ModelNumber] = 7u, [AttributeTag.SerialNumber] = "X" }, null);
            _settings.SetDeviceSavedCommand(_device, "demo.configure", "Configure", false);
            _settings.SetShouldDevicePreventNotifications(other, true);

            var changed = Record(_settings.RemoveAllDeviceSettings);
            DevmonFixture.ReloadSettings();

            // The events are sorted because the test does not fix the order in which the reset
            // raises them.
            Assert.Equal(new[] { "100 S1", "7 X" }, changed.OrderBy(device => device));
            // After the reset, a default command would be set again for model 100 and serial S1,
            // so no entry remains for that device.
            Assert.True(_settings.ShouldSetDefaultCommand(100, "S1"));
            Assert.False(other.PreventNotifications);
        }

        [Fact]
        public void StoredSettingsThatDoNotParseGiveDefaults()
        {
            // The stored XML is cut off partway, so parsing fails and every value falls back to
            // its default.
            DevmonFixture.ResetSettings("<UserSettings><PreventNotifications>maybe");

            Assert.False(_settings.PreventNotifications);
            Assert.False(_device.HasSavedCommand);
            Assert.True(_settings.ShouldSetDefaultCommand(_device.ModelNumber, _device.Serial));
        }

        [Fact]
        public void ARenamedDeviceKeepsItsStoredDisplayName()
        {
            _settings.SetDeviceSavedCommand(_device, "demo.configure", "Configure", false);
            try
            {
                // The alias Bench is added to Dev1's usual properties, and the device only reports
                // a change.
                _fixture.Refresh("Dev1", "DriverUserAlias0='Bench' " + DevmonFixture.Dev1);

                Assert.Equal(new[] { "Changed Dev1" }, _fixture.Events);
                var stored = (UserSettings)new XmlSerializer(typeof(UserSettings))
                    .Deserialize(new StringReader(Properties.Settings.Default.UserSettings));
                // The stored display name combines the model name with the alias in quotes, so it
                // reads Bound "Bench" after the rename.
                Assert.Equal("Bound \"Bench\"", stored.DevicesSettings.Single().DisplayName);
            }
            finally
            {
                // This puts Dev1 back without the alias for the tests that follow.
                _fixture.Refresh("Dev1", DevmonFixture.Dev1);
            }
        }

        [Fact]
        public void PreventAllNotificationsIsStoredAndRaisedOnlyOnAChange()
        {
            var raised = 0;
            EventHandler handler = (sender, e) => raised++;
            _settings.PreventNotificationsChanged += handler;
            _settings.PreventNotifications = true;
            // Setting the same value a second time must not raise another event.
            _settings.PreventNotifications = true;
            _settings.PreventNotificationsChanged -= handler;
            DevmonFixture.ReloadSettings();

            Assert.True(_settings.PreventNotifications);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void RunAtStartupIsOnUntilTurnedOffAndRaisedOnce()
        {
            const string devmonKey = @"Software\National Instruments\NI Device Monitor\CurrentVersion";
            using (var user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                // With false, DeleteValue does not throw when the value is missing, so the test
                // starts with nothing stored and the default is read.
                user.CreateSubKey(devmonKey).DeleteValue("RunAtStartup", false);
                try
                {
                    Assert.True(_settings.RunAtStartup);
                    var raised = 0;
                    EventHandler handler = (sender, e) => raised++;
                    _settings.RunAtStartupChanged += handler;
                    _settings.RunAtStartup = false;
                    _settings.RunAtStartup = false;
                    _settings.RunAtStartupChanged -= handler;

                    // Turning the option off stores the integer 0 under the user's Device Monitor
                    // key.
                    Assert.Equal(0, user.OpenSubKey(devmonKey).GetValue("RunAtStartup"));
                    Assert.False(_settings.RunAtStartup);
                    Assert.Equal(1, raised);
                }
                finally
                {
                    // This removes the whole vendor tree under the current user, including the key
                    // that this test created.
                    user.DeleteSubKeyTree(@"Software\National Instruments", false);
                }
            }
        }

        private List<string> Record(Action action)
        {
            var changed = new List<string>();
            EventHandler<DeviceSettingsEventArgs> handler = (sender, e) => changed.Add(e.ModelNumber + " " + e.Serial);
            _settings.DeviceSettingsChanged += handler;
            action();
            // The handler is removed so that later actions on the shared singleton do not add to
            // this list.
            _settings.DeviceSettingsChanged -= handler;
            return changed;
        }
    }
}
