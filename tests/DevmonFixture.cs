/*
 * Sets up one sandbox for the device-detection tests: a temporary folder with the definition
 * files, a devices file and a script that records its arguments, plus registry keys pointing NIDIR
 * at that folder and the test app ID at the script. Handlers are attached before
 * NotificationManager.Start, so startup announcements land in StartupEvents. Tests change devices
 * through Refresh and definitions through WriteDefinition; Dispose removes the registry keys and
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using NationalInstruments.Internal.Uixml;
using NationalInstruments.SystemApi.Hardware;
using Xunit;

namespace NationalInstruments.Devmon.Tests
{
    /// <summary>
    /// xUnit creates a single DevmonFixture for every test class in the Devmon collection, runs
    /// those classes one after another and disposes it at the end.
    /// </summary>
    [CollectionDefinition("Devmon")]
    public class DevmonCollection : ICollectionFixture<DevmonFixture>
    {
    }

    /// <summary>
    /// Starts the program's device detection once, as App.OnStartup joins it, over a devices file
    /// and definitions written here, and records what NotificationManager announces.
    /// </summary>
    public sealed class DevmonFixture : IDisposable
    {
        /// <summary>
        /// Registered with the script as its Path, so launch commands naming it pass IsValidPath.
        /// </summary>
        public const string AppID = "DevmonTestApp";
        /// <summary>
        /// Model number 100 matches the bound binding; SetDevice adds the DriverItemName0
        /// attribute.
        /// </summary>
        public const string Dev1 = "ModelName='Bound' ModelNumber='100' SerialNumber='S1'";
        private const string InstallerKey = @"Software\National Instruments\Common\Installer\";

        /// <summary>
        /// A device binds by model number 100 or, failing that, by model name NoNumber; both give
        /// the demo definition.
        /// </summary>
        private const string Bindings = @"<Bindings>
  <Binding ID='bound' Definition='demo'><Property Tag='ModelNumber' Value='100' /></Binding>
  <Binding ID='by-name' Definition='demo'><Property Tag='ModelName' Value='NoNumber' /></Binding>
</Bindings>";

        /// <summary>
        /// For Dev1, Configure's arguments fill to --device Dev1 --serial S1; demo.missing is
        /// dropped because its app ID has no registry key.
        /// </summary>
        private const string SharedTemplates = @"<Templates>
  <Definition ID='demo'>
    <Command ID='demo.configure' Caption='Configure' RunAsDefault='true' Weight='1'>
      <Launch AppID='" + AppID + @"' Arguments='--device {DriverItemName0} --serial {SerialNumber}' />
    </Command>
    <Command ID='demo.documentation' Caption='Manual' RunAsDefault='true' Weight='5'>
      <Browse Url='https://example.com/{ModelName}' />
    </Command>
    <Command ID='demo.relative' Caption='Relative' RunAsDefault='true' Weight='5'>
      <Browse Url='manuals/{ModelName}' />
    </Command>
    <Command ID='demo.missing' Caption='Not installed'>
      <Launch AppID='NotInstalled' />
    </Command>
  </Definition>
</Templates>";

        /// <summary>
        /// A new GUID per fixture keeps each run's files apart; Dispose deletes the whole tree.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "devmon-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _devicesFile;
        /// <summary>
        /// Maps each device name to its Device element; WriteDevices joins the values into the
        /// file.
        /// </summary>
        private readonly Dictionary<string, string> _devices = new Dictionary<string, string>();

        public DevmonFixture()
        {
            // The path is combined as NotificationManager combines it, so it resolves the same way
            // whether or not backslashes are separators here.
            DefinitionsFolder = Path.Combine(_root + Path.DirectorySeparatorChar, @"Shared\uixml\devmon\");
            Directory.CreateDirectory(DefinitionsFolder);
            _devicesFile = Path.Combine(_root, "devices.xml");
            ArgumentsFile = Path.Combine(_root, "arguments.txt");
            ScriptPath = Path.Combine(_root, "record-arguments.sh");
            // The script overwrites ArgumentsFile with its arguments on each launch, so a test can
            // read what the last launch passed.
            File.WriteAllText(ScriptPath, "#!/bin/sh\necho \"$@\" > \"" + ArgumentsFile + "\"\n");
            // Waits for chmod so the script is executable before any launch; this needs a chmod on
            // the PATH.
            Process.Start("chmod", "+x \"" + ScriptPath + "\"").WaitForExit();

            // The 32-bit view is the one RegistryLaunchStrategy reads.
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                machine.CreateSubKey(InstallerKey).SetValue("NIDIR", _root + Path.DirectorySeparatorChar);
                machine.CreateSubKey(RegistryLaunchStrategy.ApplicationsKey + AppID).SetValue("Path", ScriptPath);
            }
            // Definitions, the environment variable and the devices file must all exist before
            // Start below, which loads the definitions and announces the listed devices.
            WriteDefinitions();
            Environment.SetEnvironmentVariable(HardwareManager.DevicesFileVariable, _devicesFile);

            SetDevice("Dev1", Dev1);
            // Model number 999 and name Other match no binding, so Dev2 stays unannounced.
            SetDevice("Dev2", "ModelName='Other' ModelNumber='999' SerialNumber='S2'");
            WriteDevices();
            ResetSettings();

            var settingsManager = SettingsManager.Instance;
            var notificationManager = NotificationManager.Instance;
            notificationManager.DeviceAdded += (sender, e) => Events.Add("Added " + e.DeviceViewModel.Bag[SystemApi.AttributeTag.DriverItemName0]);
            notificationManager.DeviceRemoved += (sender, e) => Events.Add("Removed " + e.DeviceViewModel.Bag[SystemApi.AttributeTag.DriverItemName0]);
            notificationManager.DeviceChanged += (sender, e) => Events.Add("Changed " + e.DeviceViewModel.Bag[SystemApi.AttributeTag.DriverItemName0]);
            notificationManager.DeviceAdded += (sender, e) => Announced.Add(e.DeviceViewModel);
            notificationManager.FirstRefreshCompleted += (sender, e) => FirstRefreshCount++;
            // Joins the settings manager to additions and changes as App.OnStartup does; the
            // saved-command assertions depend on it.
            notificationManager.DeviceAdded += settingsManager.NotificationManager_DeviceChanged;
            notificationManager.DeviceChanged += settingsManager.NotificationManager_DeviceChanged;
            notificationManager.Start();
            // Copied, because Refresh clears Events.
            StartupEvents = Events.ToList();
        }

        public string DefinitionsFolder { get; private set; }
        public string ScriptPath { get; private set; }
        public string ArgumentsFile { get; private set; }
        public List<string> Events { get; } = new List<string>();
        public List<string> StartupEvents { get; private set; }
        public List<DeviceViewModel> Announced { get; } = new List<DeviceViewModel>();
        public int FirstRefreshCount { get; private set; }

        public DeviceViewModel Device(string name)
        {
            // Last picks the newest view model when a device is announced more than once; a name
            // never announced throws.
            return Announced.Last(device => (string)device.Bag[SystemApi.AttributeTag.DriverItemName0] == name);
        }

        /// <summary>
        /// Plugs in, changes (attributes) or unplugs (null) a device and lets the program refresh,
        /// as a click on the tray icon does.
        /// </summary>
        public void Refresh(string name, string attributes)
        {
            // The file is rewritten before the refresh, since the refresh reads it; Events is then
            // cleared so it holds only this refresh's announcements.
            SetDevice(name, attributes);
            WriteDevices();
            Events.Clear();
            NotificationManager.Instance.RefreshPropertyBags();
        }

        /// <summary>
        /// Stores these user settings (none by default) and makes SettingsManager load them.
        /// </summary>
        public static void ResetSettings(string stored = "")
        {
            Properties.Settings.Default.UserSettings = stored;
            Properties.Settings.Default.Save();
            ReloadSettings();
        }

        /// <summary>
        /// Makes SettingsManager load the user settings again from where they are stored.
        /// </summary>
        public static void ReloadSettings()
        {
            Properties.Settings.Default.Reload();
            // Clears SettingsManager's private cached settings by reflection so the next use
            // rebuilds them from Settings; if that field is renamed, GetField returns null and
            // this line throws.
            typeof(SettingsManager).GetField("_userSettingsInstance", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(SettingsManager.Instance, null);
        }

        /// <summary>
        /// Writes the definitions the tests rely on, in place of any others.
        /// </summary>
        public void WriteDefinitions()
        {
            WriteDefinition(XmlItemManager.BindingsFile, Bindings);
            WriteDefinition(XmlItemManager.SharedTemplatesFile, SharedTemplates);
        }

        public void WriteDefinition(string fileName, string xml)
        {
            File.WriteAllText(Path.Combine(DefinitionsFolder, fileName), xml);
        }

        public void Dispose()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Passing false ignores keys that are already gone.
                machine.DeleteSubKeyTree(InstallerKey, false);
                machine.DeleteSubKeyTree(RegistryLaunchStrategy.ApplicationsKey + AppID, false);
            }
            Directory.Delete(_root, true);
        }

        private void SetDevice(string name, string attributes)
        {
            if (attributes == null)
            {
                _devices.Remove(name);
            }
            else
            {
                // The name goes into DriverItemName0, the key HardwareManager matches devices by
                // between refreshes; attributes is raw single-quoted XML attribute text.
                _devices[name] = "<Device DriverItemName0='" + name + "' " + attributes + " />";
            }
        }

        private void WriteDevices()
        {
            File.WriteAllText(_devicesFile, "<Devices>" + string.Concat(_devices.Values) + "</Devices>");
        }
    }
}
