/*
 * Tracks items reported by HardwareManager and turns them into DeviceViewModel instances, raising
 * DeviceAdded, DeviceRemoved and DeviceChanged for listeners. Start must be called first: it loads
 * the bindings, then the shared templates, and only then starts the first full refresh. An item
 * whose bag XmlItemManager.Bind accepts lives in _bagMap. A shown item whose bag later stops
 * binding moves to _unboundMap, keeping its view model in case it binds again. Every property
 * change, addition or removal on a hooked bag re-runs Bind to decide which map it belongs in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.Internal.Uixml;
using NationalInstruments.SystemApi;
using NationalInstruments.SystemApi.Hardware;

namespace NationalInstruments.Devmon
{
    #region EventArgs

    /// <summary>
    /// Carries the affected view model for the three device events.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceViewModel DeviceViewModel { get; set; }
    }

    #endregion // EventArgs

    public class NotificationManager : IHardwareNotifier
    {
        #region Members

        private static volatile NotificationManager _notificationManagerInstance;
        private readonly XmlItemManager _xmlItemManager;

        private readonly HardwareManager _hardwareManager;

        /// <summary>
        /// Set by the first RefreshAllComplete only. It also gates definition reloads in
        /// PropertyBag_PropertyChanged.
        /// </summary>
        private bool _firstRefreshCompleted;
        /// <summary>
        /// Bags that currently bind, whose view models should be shown.
        /// </summary>
        private readonly Dictionary<PropertyBag, DeviceViewModel> _bagMap = new Dictionary<PropertyBag, DeviceViewModel>();
        /// <summary>
        /// Bags that bound earlier and then stopped binding. Their view models are kept, not
        /// disposed, until the item is removed or binds again.
        /// </summary>
        private readonly Dictionary<PropertyBag, DeviceViewModel> _unboundMap = new Dictionary<PropertyBag, DeviceViewModel>();

        #endregion

        #region Events

        public event EventHandler<DeviceEventArgs> DeviceAdded;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;
        public event EventHandler<DeviceEventArgs> DeviceChanged;
        public event EventHandler FirstRefreshCompleted;

        #endregion

        #region Constructor

        private NotificationManager()
        {
            _hardwareManager = HardwareManager.LocalInstance;
            _hardwareManager.ItemAdded += HardwareManager_ItemAdded;
            _hardwareManager.ItemRemoved += HardwareManager_ItemRemoved;
            _hardwareManager.RefreshAllComplete += HardwareManager_RefreshAllComplete;

            // The directory is built from RegistryManager.NIDirectory. If that registry value is
            // missing, Path.Combine throws ArgumentNullException here.
            var uixmlDirectory = Path.Combine(RegistryManager.NIDirectory, @"Shared\uixml\devmon\");

            _xmlItemManager = new XmlItemManager(null, new FileSystemXmlRetrievalStrategy(uixmlDirectory), new BackwardCompatibleLaunchStrategy());
        }

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Created on first access. The private constructor subscribes to the hardware events right
        /// away.
        /// </summary>
        public static NotificationManager Instance
        {
            get
            {
                if (_notificationManagerInstance == null) // Check to see if an instance has been created already
                {
                    _notificationManagerInstance = new NotificationManager(); // If not, make one
                }
                return _notificationManagerInstance;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Chains two asynchronous loads, then calls StartRefreshAll(true). Bindings that load with
        /// only duplicate IDs are accepted, and any other non-success result throws inside the
        /// callback. Shared templates count as failed only on Error_Unknown or Error_XmlDisallowed;
        /// every other result still starts the refresh.
        /// </summary>
        public void Start()
        {
            _xmlItemManager.BeginLoadBindings(
                    (bindingsResult, bindingsState) =>
                    {
                        switch (bindingsResult)
                        {
                            case XmlLoadResult.Success:
                            case XmlLoadResult.Error_DuplicateIDInDefinition:
                                {
                                    _xmlItemManager.BeginLoadSharedTemplates(
                                        (sharedResult, sharedState) =>
                                        {
                                            if (sharedResult == XmlLoadResult.Error_Unknown ||
                                                sharedResult == XmlLoadResult.Error_XmlDisallowed)
                                            {
                                                throw new Exception("Unable to load Shared Templates Bindings");
                                            }
                                            _hardwareManager.StartRefreshAll(true);
                                        }, null);
                                    break;
                                }
                            default:
                                {
                                    throw new Exception("Unable to load UIXML Bindings");
                                }
                        }
                    }, null);
        }

        /// <summary>
        /// Starts another refresh, passing false where Start passes true.
        /// </summary>
        public void RefreshPropertyBags()
        {
            _hardwareManager.StartRefreshAll(false);
        }

        #endregion

        #region Event Handlers

        #endregion

        #endregion

        #region Protected

        #region Events

        protected virtual void OnDeviceAdded(DeviceViewModel devicevm)
        {
            if (DeviceAdded != null)
            {
                DeviceAdded(this, new DeviceEventArgs { DeviceViewModel = devicevm });
            }
        }

        protected virtual void OnDeviceRemoved(DeviceViewModel devicevm)
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved(this, new DeviceEventArgs { DeviceViewModel = devicevm });
            }
        }

        protected virtual void OnDeviceChanged(DeviceViewModel devicevm)
        {
            if (DeviceChanged != null)
            {
                DeviceChanged(this, new DeviceEventArgs { DeviceViewModel = devicevm });
            }
        }

        protected virtual void OnFirstRefreshCompleted()
        {
            if (FirstRefreshCompleted != null)
            {
                FirstRefreshCompleted(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #endregion

        #region Private

        #region Event Handlers

        /// <summary>
        /// All three bag events are hooked before binding. A bag that does not bind now is still
        /// watched and is added later once a change makes Bind succeed.
        /// </summary>
        private void HardwareManager_ItemAdded(object sender, HardwareItemEventArgs e)
        {
            var bag = e.Item;
            if (bag != null)
            {
                bag.PropertyChanged += PropertyBag_PropertyChanged;
                bag.PropertyAdded += PropertyBag_PropertyChanged;
                bag.PropertyRemoved += PropertyBag_PropertyChanged;

                bool hasCommands;
                if (_xmlItemManager.Bind(bag, out hasCommands))
                {
                    _bagMap[bag] = new DeviceViewModel(bag, _xmlItemManager);
                    OnDeviceAdded(_bagMap[bag]);
                }
            }
        }

        /// <summary>
        /// Unhooks the bag, then raises DeviceRemoved, disposes the view model and drops it, from
        /// whichever map holds it. A bag found in neither map is only unhooked.
        /// </summary>
        private void HardwareManager_ItemRemoved(object sender, HardwareItemEventArgs e)
        {
            var bag = e.Item;
            if (bag != null)
            {
                bag.PropertyChanged -= PropertyBag_PropertyChanged;
                bag.PropertyAdded -= PropertyBag_PropertyChanged;
                bag.PropertyRemoved -= PropertyBag_PropertyChanged;

                if (_bagMap.ContainsKey(bag))
                {
                    OnDeviceRemoved(_bagMap[bag]);
                    _bagMap[bag].Dispose();
                    _bagMap.Remove(bag);
                }
                else if (_unboundMap.ContainsKey(bag))
                {
                    OnDeviceRemoved(_unboundMap[bag]);
                    _unboundMap[bag].Dispose();
                    _unboundMap.Remove(bag);
                }
            }
        }

        private void HardwareManager_RefreshAllComplete(object sender, System.EventArgs e)
        {
            // Later refreshes do not raise FirstRefreshCompleted again.
            if (!_firstRefreshCompleted)
            {
                _firstRefreshCompleted = true;
                OnFirstRefreshCompleted();
            }
        }

        private void PropertyBag_PropertyChanged(object sender, PropertyEventArgs e)
        {
            // The sender is the bag that raised the event. This same handler also serves
            // PropertyAdded and PropertyRemoved.
            var bag = (PropertyBag)sender;
            if (bag != null)
            {
                // If this bag is in the bagMap then it should appear in the GUI and it is our job to ensure it does.
                var isBound = _bagMap.ContainsKey(bag);
                var wasUnbound = _unboundMap.ContainsKey(bag);

                bool hasCommands;
                if (_xmlItemManager.Bind(bag, out hasCommands))
                {
                    // First successful bind of an untracked bag creates and announces a new view
                    // model.
                    if (!isBound && !wasUnbound)
                    {
                        _bagMap[bag] = new DeviceViewModel(bag, _xmlItemManager);
                        OnDeviceAdded(_bagMap[bag]);
                    }
                    else
                    {
                        // A bag that binds again reuses its earlier view model. It is announced as
                        // added and then, like any bound bag, as changed.
                        if (wasUnbound)
                        {
                            _bagMap[bag] = _unboundMap[bag];
                            _unboundMap.Remove(bag);
                            OnDeviceAdded(_bagMap[bag]);
                        }

                        OnDeviceChanged(_bagMap[bag]);

                        // Reload the definition if this device was just bound after the first refresh (ie hotplug)
                        if (hasCommands && _firstRefreshCompleted && _bagMap[bag].IsOpen)
                        {
                            // Passing null means no view callback runs after this load.
                            _bagMap[bag].BeginLoadItemDefinition(null);
                        }
                    }
                }
                else if (isBound)
                {
                    // This device wasn't otherwise bound before, so remove it.
                    OnDeviceRemoved(_bagMap[bag]);
                    // Kept rather than disposed, and the bag stays hooked, so a later successful
                    // Bind restores the same instance.
                    _unboundMap[bag] = _bagMap[bag];
                    _bagMap.Remove(bag);
                }
            }
        }

        #endregion Event Handlers

        #endregion Private
    }
}
