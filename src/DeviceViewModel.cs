/*
 * Wraps one hardware item's property bag as a bindable view model. Display text such as model,
 * alias and window title is computed from the bag on each read. Saved-command and notification
 * state is read from SettingsManager, keyed by model number and serial. Changes in the bag, or in
 * this device's settings, become PropertyChanged notifications for the property names that depend
 * on them. Commands come from an item definition that XmlItemManager loads asynchronously. Until
 * LoadedDefinitionCallback stores it, Commands is empty and DefaultCommand is null. Dispose
 * removes the subscription that the constructor adds to the shared SettingsManager.
 */
using NationalInstruments.Internal.Uixml;
using NationalInstruments.SystemApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NationalInstruments.Devmon
{
    public class DeviceViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Members

        private const string IconPathStyleSuffix = "Icon";
        /// <summary>
        /// Guards the settings unsubscription so that repeated Dispose calls detach the handler at
        /// most once. Both the Dispose and finalizer paths set it.
        /// </summary>
        private bool _disposed = false;

        private readonly XmlItemManager _xmlItemManager;
        /// <summary>
        /// Stays null until a definition load finishes with success or with duplicate IDs.
        /// Commands, DefaultCommand and RunSavedCommand all read it.
        /// </summary>
        private ItemDefinition _itemDefinition;
        private PropertyBag _bag;
        /// <summary>
        /// Cache for DefaultCommand. While _defaultCommandCached is false, no scan of the current
        /// definition has run yet. When the flag is true and this field is null, the definition has
        /// no RunAsDefault command.
        /// </summary>
        private CommandDefinition _defaultCommand;
        private bool _defaultCommandCached;
        private bool _isLastItem;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only through OnDeviceRemoved, and nothing in this class calls that on its own.
        /// </summary>
        public event EventHandler DeviceRemoved;

        #endregion

        #region Constructor/Finalizer/Dispose

        public DeviceViewModel(PropertyBag deviceBag, XmlItemManager xmlItemManager)
        {
            // Assigns through the Bag setter rather than the field, so PropertyBag_PropertyChanged
            // gets hooked onto the bag.
            Bag = deviceBag;
            _xmlItemManager = xmlItemManager;
            // The handler is held by a process-wide singleton's event, which keeps this instance
            // reachable until Dispose removes it. The handler filters events by model number and
            // serial.
            SettingsManager.Instance.DeviceSettingsChanged += SettingsManager_PropertyChanged;
        }

        /// <summary>
        /// Runs only if Dispose was not called. With disposing false it leaves the settings
        /// subscription in place and only sets the flag.
        /// </summary>
        ~DeviceViewModel()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Set from outside and raises no change notification. NotificationManager reloads the
        /// definition after a hotplug only while this is true.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// True for the last device in the tray window's list, which draws no separator under it.
        /// </summary>
        public bool IsLastItem
        {
            get { return _isLastItem; }
            set
            {
                if (_isLastItem != value)
                {
                    _isLastItem = value;
                    OnPropertyChanged("IsLastItem");
                }
            }
        }

        /// <summary>
        /// Looked up in SettingsManager on every read rather than cached, so it always reflects the
        /// current per-device entry.
        /// </summary>
        public bool PreventNotifications
        {
            get { return SettingsManager.Instance.GetShouldDevicePreventNotifications(ModelNumber, Serial); }
        }

        /// <summary>
        /// A lazy iterator. Each enumeration builds new CommandViewModel objects from whatever
        /// definition is loaded at that moment, so instances are not shared between enumerations.
        /// </summary>
        public IEnumerable<CommandViewModel> Commands
        {
            get
            {
                if (_itemDefinition == null)
                {
                    yield break;
                }
                foreach (var item in _itemDefinition.TopLevelCommands)
                {
                    yield return new CommandViewModel(item, this);
                }
            }
        }

        /// <summary>
        /// Picks the RunAsDefault command with the greatest Weight. The comparison is strict, so
        /// ties keep the first one seen. For example, eligible weights 2, 5, 5 select the first
        /// command of weight 5.
        /// </summary>
        public CommandDefinition DefaultCommand
        {
            get
            {
                // Before any definition is loaded this returns the field, which is null after
                // construction and after LoadedDefinitionCallback resets it.
                if (_itemDefinition == null || _defaultCommandCached)
                {
                    return _defaultCommand;
                }

                foreach (var item in _itemDefinition.TopLevelCommands)
                {
                    if (!item.RunAsDefault)
                    {
                        continue;
                    }
                    if (_defaultCommand == null || item.Weight > _defaultCommand.Weight)
                    {
                        _defaultCommand = item;
                    }
                }
                // Marked as cached even when nothing qualified. Later reads then skip the scan and
                // return null until a new definition clears the flag.
                _defaultCommandCached = true;
                return _defaultCommand;
            }
        }

        public bool HasSavedCommand
        {
            // Also true while notifications are prevented, because SavedCommandName then reports
            // the do-nothing text.
            get { return PreventNotifications || !string.IsNullOrEmpty(SettingsManager.Instance.GetDeviceSavedCommandID(ModelNumber, Serial)); }
        }

        public string SavedCommandName
        {
            // Yields the empty string when the device has no settings entry.
            get { return (PreventNotifications) ? StringLibrary.DoNothing : SettingsManager.Instance.GetDeviceSavedCommandName(ModelNumber, Serial); }
        }

        /// <summary>
        /// The saved command's name for the tray window's action button, null while it is empty.
        /// </summary>
        public string CaptionForSavedCommand
        {
            get
            {
                var savedCommandName = SavedCommandName;
                return string.IsNullOrEmpty(savedCommandName) ? null : savedCommandName;
            }
        }

        public string SavedCommandID
        {
            get { return SettingsManager.Instance.GetDeviceSavedCommandID(ModelNumber, Serial); }
        }

        public string DisplayName
        {
            get
            {
                // Example: Model "M1" with alias "lab" gives M1 "lab". With an empty alias the
                // result is just M1.
                return (string.IsNullOrEmpty(Alias) ?
                    string.Format("{0}", Model) :
                    string.Format("{0} \"{1}\"", Model, Alias));
            }
        }

        // Gets the user alias (or item name if no user alias exists)
        public string Alias
        {
            get
            {
                var alias = (string)Bag[AttributeTag.DriverUserAlias0];
                // An item name that parses as a Guid is treated as no alias, so DisplayName shows
                // only the model.
                if (string.IsNullOrEmpty(alias))
                {
                    alias = (string)Bag[AttributeTag.DriverItemName0];
                    Guid dummy;
                    if (Guid.TryParse(alias, out dummy))
                    {
                        alias = string.Empty;
                    }
                }
                return alias;
            }
        }

        public string Model
        {
            get
            {
                // ModelName wins when it is non-empty. Otherwise the item name is used, and an
                // item name shaped like a Guid becomes PropertyUnknown.
                var model = (string)Bag.GetPropertyOrDefault(AttributeTag.ModelName, String.Empty);
                if (String.IsNullOrEmpty(model))
                {
                    model = (string)Bag[AttributeTag.DriverItemName0];
                    Guid dummy;
                    if (Guid.TryParse(model, out dummy))
                    {
                        model = UixmlStringLibrary.PropertyUnknown;
                    }
                }
                return model;
            }
        }

        public uint ModelNumber
        {
            // Defaults to 0 when the tag is missing. Serial defaults to empty, so two bags lacking
            // both tags map to the same settings entry.
            get { return (uint)Bag.GetPropertyOrDefault(AttributeTag.ModelNumber, 0u); }
        }

        public string Serial
        {
            get { return (string)Bag.GetPropertyOrDefault(AttributeTag.SerialNumber, String.Empty); }
        }

        public string WindowTitle
        {
            get { return string.Format("{0} - {1}", DisplayName, StringLibrary.ApplicationName); }
        }

        public string Image
        {
            get
            {
                // Append IconSuffix to the path for binding
                return NationalInstruments.Internal.Media.MediaManager.GetDeviceImageId(_bag) + IconPathStyleSuffix;
            }
        }

        public PropertyBag Bag
        {
            get
            {
                return _bag;
            }
            // Private, so only the constructor assigns it. Each assignment moves the
            // PropertyChanged subscription from the old bag to the new one, keeping exactly one
            // bag hooked.
            private set
            {
                if (_bag != null)
                {
                    _bag.PropertyChanged -= PropertyBag_PropertyChanged;
                }
                _bag = value;
                if (_bag != null)
                {
                    _bag.PropertyChanged += PropertyBag_PropertyChanged;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finds the top-level command whose ID equals the saved ID and runs it against Bag.
        /// Returns false when no ID is saved or no command matches; otherwise returns RunCommand's
        /// result. The definition must be loaded first, since the loop reads _itemDefinition.
        /// </summary>
        public bool RunSavedCommand()
        {
            var savedCommandID = SettingsManager.Instance.GetDeviceSavedCommandID(ModelNumber, Serial);
            if (!string.IsNullOrEmpty(savedCommandID))
            {
                foreach (var item in _itemDefinition.TopLevelCommands)
                {
                    if (item.ID != savedCommandID)
                    {
                        continue;
                    }
                    var command = new CommandViewModel(item, this);
                    return command.RunCommand(Bag, false);
                }
            }
            return false;
        }

        /// <summary>
        /// The view callback is passed as the third argument. LoadedDefinitionCallback later casts
        /// its state argument to Action and invokes it when non-null.
        /// </summary>
        public void BeginLoadItemDefinition(Action loadedDefinitionViewCallback)
        {
            _xmlItemManager.BeginLoadItemDefinition(Bag, LoadedDefinitionCallback, loadedDefinitionViewCallback);
        }

        #endregion

        #region Dispose Methods

        public void Dispose()
        {
            Dispose(true);
            // No need to finalize because we just took care of all our stuff
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribes only on an explicit Dispose, and only once.
            if (disposing && !_disposed)
            {
                SettingsManager.Instance.DeviceSettingsChanged -= SettingsManager_PropertyChanged;
            }
            _disposed = true;
        }

        #endregion

        #endregion

        #region Protected

        #region Events

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Public, so code outside this class can raise DeviceRemoved for this instance.
        /// </summary>
        public virtual void OnDeviceRemoved()
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved(this, new EventArgs());
            }
        }

        #endregion

        #endregion

        #region Private

        #region Methods

        #region Event Handlers

        private void PropertyBag_PropertyChanged(object sender, PropertyEventArgs e)
        {
            // Only the three tags feeding Alias and Model trigger notifications. WindowTitle is
            // included because it embeds DisplayName.
            if (e.TagID == AttributeTag.DriverUserAlias0 || e.TagID == AttributeTag.DriverItemName0 || e.TagID == AttributeTag.ModelName)
            {
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("Alias");
                OnPropertyChanged("Model");
                OnPropertyChanged("WindowTitle");
            }
        }

        void SettingsManager_PropertyChanged(object sender, DeviceSettingsEventArgs e)
        {
            // DeviceSettingsChanged is shared by all devices, so events for other model and serial
            // pairs are ignored.
            if (e.ModelNumber != ModelNumber || e.Serial != Serial)
            {
                return;
            }
            // All five properties read SettingsManager, so each one is re-announced.
            OnPropertyChanged("PreventNotifications");
            OnPropertyChanged("HasSavedCommand");
            OnPropertyChanged("SavedCommandName");
            OnPropertyChanged("CaptionForSavedCommand");
            OnPropertyChanged("SavedCommandID");
        }

        private void LoadedDefinitionCallback(XmlLoadResult result, ItemDefinition definition, object state)
        {
            // A duplicate-ID result still supplies a usable definition. Any other result keeps the
            // previous definition and skips the view callback.
            if (result == XmlLoadResult.Success ||
                result == XmlLoadResult.Error_DuplicateIDInDefinition)
            {
                _itemDefinition = definition;
                // Clearing the cache forces the DefaultCommand read below to rescan the new
                // definition and fill _defaultCommand.
                _defaultCommand = null;
                _defaultCommandCached = false;

                var settingsManager = SettingsManager.Instance;
                // The default is stored only when the device has no settings entry or its saved
                // command was itself a definition default. This way a user's own choice or
                // prevention is never overwritten.
                if (DefaultCommand != null && settingsManager.ShouldSetDefaultCommand(ModelNumber, Serial))
                {
                    // Passing true marks the command as a definition default, so a later load may
                    // replace it.
                    settingsManager.SetDeviceSavedCommand(this, _defaultCommand.ID, _defaultCommand.Caption, true);
                }
                OnPropertyChanged("Commands");

                if (state != null)
                {
                    ((Action)state)();
                }
            }
        }

        #endregion

        #endregion

        #region Members

        #endregion

        #endregion
    }
}
