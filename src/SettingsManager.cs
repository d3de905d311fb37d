/*
 * Holds per-user settings: a global notification switch, the startup flag delegated to
 * RegistryManager, and a list of per-device entries keyed by model number and serial. The settings
 * object is deserialized lazily from one XML string in the application settings and then cached.
 * Every change to it reserializes and saves the whole object. Device-level changes raise
 * DeviceSettingsChanged with the model number and serial, which each DeviceViewModel filters to
 * refresh its own bound properties.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace NationalInstruments.Devmon
{
    // SettingManager is not a UI element.
    internal class SettingsManager
    {
        #region Members

        private static volatile SettingsManager _settingsManagerInstance;
        /// <summary>
        /// Once set, CurrentSettings keeps returning this object and never rereads the stored
        /// string.
        /// </summary>
        private UserSettings _userSettingsInstance;

        #endregion

        #region Events

        public event EventHandler RunAtStartupChanged;
        public event EventHandler PreventNotificationsChanged;
        public event EventHandler<DeviceSettingsEventArgs> DeviceSettingsChanged;

        #endregion

        #region Constructor

        private SettingsManager()
        {
        }

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Created on first access. The constructor does nothing; settings load on the first
        /// CurrentSettings read.
        /// </summary>
        public static SettingsManager Instance
        {
            get
            {
                if (_settingsManagerInstance == null) // Check to see if an instance has been created already
                {
                    _settingsManagerInstance = new SettingsManager(); // If not, make one
                }
                return _settingsManagerInstance;
            }
        }
        private UserSettings CurrentSettings
        {
            get
            {
                // Initialize user settings instance
                if (_userSettingsInstance != null)
                {
                    return _userSettingsInstance;
                }
                var userSettings = Properties.Settings.Default.UserSettings;
                // An empty stored string means nothing has been saved yet, so defaults are used.
                if (string.IsNullOrEmpty(userSettings))
                {
                    _userSettingsInstance = new UserSettings();
                }
                else
                {
                    // Any deserialization exception falls back to defaults. The unreadable string
                    // is replaced only at the next save.
                    var serializer = new XmlSerializer(typeof(UserSettings));
                    using (var strReader = new StringReader(userSettings))
                    {
                        try
                        {
                            _userSettingsInstance = (UserSettings)serializer.Deserialize(strReader);
                        }
                        catch (Exception)
                        {
                            // Corrupt settings or settings file
                            _userSettingsInstance = new UserSettings();
                        }
                    }
                }
                return _userSettingsInstance;
            }
        }
        public bool PreventNotifications
        {
            get
            {
                return CurrentSettings.PreventNotifications;
            }
            set
            {
                // Saves and notifies only when the value actually changes.
                if (value != CurrentSettings.PreventNotifications)
                {
                    CurrentSettings.PreventNotifications = value;
                    SaveSettings();
                    OnPreventNotificationsChanged();
                }
            }
        }
        public bool RunAtStartup
        {
            get
            {
                return RegistryManager.RunAtStartup;
            }
            set
            {
                // Compares against the registry on each set rather than a cached value.
                if (value != RegistryManager.RunAtStartup)
                {
                    RegistryManager.RunAtStartup = value;
                    OnRunAtStartupChanged();
                }
            }
        }
        #endregion

        #region Methods

        public void UpgradeSettingsIfNeeded()
        {
            // Upgrade copies values from a previous version's settings store. Setting the flag
            // afterwards ensures the copied values cannot leave it false, so the copy runs once.
            if (Properties.Settings.Default.UpgradeDone)
            {
                return;
            }
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeDone = true;
            Properties.Settings.Default.Save();
        }

        #endregion

        #region Notification Manager Event Handlers

        /// <summary>
        /// Updates display name if the device displayName has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NotificationManager_DeviceChanged(object sender, DeviceEventArgs e)
        {
            // Only refreshes the stored DisplayName of an existing entry. Devices without an entry
            // are not added, and no DeviceSettingsChanged is raised.
            var deviceViewModel = e.DeviceViewModel;
            var deviceSettings = GetDeviceSettings(deviceViewModel.ModelNumber, deviceViewModel.Serial);

            if (deviceSettings == null || deviceSettings.DisplayName == deviceViewModel.DisplayName)
            {
                return;
            }
            // Display name changed
            deviceSettings.DisplayName = deviceViewModel.DisplayName;
            SaveSettings();
        }
        #endregion

        #region Device Settings

        /// <summary>
        /// Turning prevention on clears the saved command and the default mark.
        /// ShouldSetDefaultCommand then returns false, so a later definition load cannot replace
        /// the do-nothing choice. For a device with no entry, only true creates one; false changes
        /// nothing but still saves and raises the event.
        /// </summary>
        public void SetShouldDevicePreventNotifications(DeviceViewModel deviceViewModel, bool preventNotifications)
        {
            var deviceSettings = GetDeviceSettings(deviceViewModel.ModelNumber, deviceViewModel.Serial);
            if (deviceSettings != null)
            {
                if (deviceSettings.PreventNotifications == preventNotifications)
                {
                    return;
                }
                deviceSettings.PreventNotifications = preventNotifications;
                if (preventNotifications)
                {
                    deviceSettings.IsUixmlDefaultCommand = false;
                    deviceSettings.SavedCommandID = string.Empty;
                    deviceSettings.SavedCommandName = string.Empty;
                }
            }
            else if (preventNotifications)
            {
                CurrentSettings.DevicesSettings.Add(new DeviceSettings
                {
                    DisplayName = deviceViewModel.DisplayName,
                    ModelNumber = deviceViewModel.ModelNumber,
                    Serial = deviceViewModel.Serial,
                    PreventNotifications = true,
                    IsUixmlDefaultCommand = false,
                    SavedCommandID = string.Empty,
                    SavedCommandName = string.Empty
                });
            }
            SaveSettings();
            OnDeviceSettingsChanged(deviceViewModel.ModelNumber, deviceViewModel.Serial);
        }

        /// <summary>
        /// Devices without an entry are never prevented.
        /// </summary>
        public bool GetShouldDevicePreventNotifications(uint modelNumber, string serial)
        {
            var deviceSettings = GetDeviceSettings(modelNumber, serial);
            return (deviceSettings != null && deviceSettings.PreventNotifications);
        }

        /// <summary>
        /// Saving a command always clears the device's PreventNotifications, because the two
        /// choices exclude each other. isDefaultCommand records whether the choice came from a
        /// definition default, which lets ShouldSetDefaultCommand allow replacing it later.
        /// </summary>
        public void SetDeviceSavedCommand(DeviceViewModel deviceViewModel, string commandID, string commandName, bool isDefaultCommand)
        {
            var deviceSettings = GetDeviceSettings(deviceViewModel.ModelNumber, deviceViewModel.Serial);
            if (deviceSettings != null)
            {
                deviceSettings.PreventNotifications = false;
                deviceSettings.IsUixmlDefaultCommand = isDefaultCommand;
                deviceSettings.SavedCommandID = commandID;
                deviceSettings.SavedCommandName = commandName;
            }
            else
            {
                CurrentSettings.DevicesSettings.Add(new DeviceSettings
                {
                    DisplayName = deviceViewModel.DisplayName,
                    ModelNumber = deviceViewModel.ModelNumber,
                    Serial = deviceViewModel.Serial,
                    PreventNotifications = false,
                    IsUixmlDefaultCommand = isDefaultCommand,
                    SavedCommandID = commandID,
                    SavedCommandName = commandName
                });
            }
            SaveSettings();
            OnDeviceSettingsChanged(deviceViewModel.ModelNumber, deviceViewModel.Serial);
        }

        public string GetDeviceSavedCommandID(uint modelNumber, string serial)
        {
            var deviceSettings = GetDeviceSettings(modelNumber, serial);

            // Returns an empty string, not null, for unknown devices.
            return deviceSettings == null ? string.Empty : deviceSettings.SavedCommandID;
        }

        public string GetDeviceSavedCommandName(uint modelNumber, string serial)
        {
            var deviceSettings = GetDeviceSettings(modelNumber, serial);

            return deviceSettings == null ? string.Empty : deviceSettings.SavedCommandName;
        }

        /// <summary>
        /// Resets the entry but keeps it in the list with IsUixmlDefaultCommand false.
        /// ShouldSetDefaultCommand then returns false, so the next definition load does not restore
        /// a default.
        /// </summary>
        public void RemoveSavedCommand(uint modelNumber, string serial)
        {
            var deviceSettings = GetDeviceSettings(modelNumber, serial);
            if (deviceSettings == null)
            {
                return;
            }
            deviceSettings.PreventNotifications = false;
            deviceSettings.IsUixmlDefaultCommand = false;
            deviceSettings.SavedCommandID = string.Empty;
            deviceSettings.SavedCommandName = string.Empty;

            SaveSettings();
            OnDeviceSettingsChanged(deviceSettings.ModelNumber, deviceSettings.Serial);
        }

        public void RemoveAllDeviceSettings()
        {
            if (CurrentSettings.DevicesSettings.Count == 0)
            {
                return;
            }
            DeviceSettings deviceSettings;
            // Walks backwards so RemoveAt never shifts an index still to be visited. One event is
            // raised per entry after its removal, so handlers already read defaults; a single save
            // follows.
            for (var index = CurrentSettings.DevicesSettings.Count - 1; index >= 0; index--)
            {
                deviceSettings = CurrentSettings.DevicesSettings[index];
                CurrentSettings.DevicesSettings.RemoveAt(index);
                OnDeviceSettingsChanged(deviceSettings.ModelNumber, deviceSettings.Serial);
            }
            SaveSettings();
        }

        #endregion

        #region UIXML Settings

        public bool ShouldSetDefaultCommand(uint modelNumber, string serial)
        {
            var deviceSettings = GetDeviceSettings(modelNumber, serial);
            // True for unknown devices, or when the saved command was itself a definition default.
            // False once a choice was saved with isDefaultCommand false, or after prevention or
            // RemoveSavedCommand.
            return deviceSettings == null || deviceSettings.IsUixmlDefaultCommand;
        }

        #endregion

        #region Event Handlers

        #endregion

        #endregion

        #region Private

        #region Methods

        private void OnRunAtStartupChanged()
        {
            if (RunAtStartupChanged != null)
            {
                RunAtStartupChanged(this, EventArgs.Empty);
            }
        }

        private void OnPreventNotificationsChanged()
        {
            if (PreventNotificationsChanged != null)
            {
                PreventNotificationsChanged(this, EventArgs.Empty);
            }
        }

        private void OnDeviceSettingsChanged(uint modelNumber, string serial)
        {
            if (DeviceSettingsChanged != null)
            {
                DeviceSettingsChanged(this, new DeviceSettingsEventArgs { ModelNumber = modelNumber, Serial = serial });
            }
        }

        private DeviceSettings GetDeviceSettings(uint modelNumber, string serial)
        {
            // A linear search that returns the first match or null. Serial uses ordinal,
            // case-sensitive equality. The methods here add an entry only after this returns null,
            // so they never create duplicates.
            return CurrentSettings.DevicesSettings.Find(x => x.ModelNumber == modelNumber && x.Serial == serial);
        }

        private void SaveSettings()
        {
            string settings;
            // Serializes the whole cached object, loading it first through CurrentSettings if
            // needed. It then overwrites the single stored string before Save persists it.
            var serializer = new XmlSerializer(typeof(UserSettings));
            using (var strWriter = new StringWriter())
            {
                serializer.Serialize(strWriter, CurrentSettings);
                settings = strWriter.ToString();
            }
            Properties.Settings.Default.UserSettings = settings;
            Properties.Settings.Default.Save();
        }
        #endregion

        #endregion
    }
}
