/*
 * Coordinates the tray UI. It owns the notify icon, the tray popup, the About window and one
 * notification window per device, and it mirrors the devices reported by an IHardwareNotifier in
 * BoundDevices. Devices that are added go through OpenDeviceUI, which loads the item definition
 * and then either runs a saved command or shows the device window on the dispatcher. Until the
 * notifier's first refresh completes, the icon stays hidden and both automatic opens and balloon
 * tips are suppressed. The settings properties pass straight through to SettingsManager, and its
 * change events are raised again as PropertyChanged.
 */
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using NationalInstruments.Internal.Uixml;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace NationalInstruments.Devmon
{
    public class UIManager : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Hidden until the first refresh completes; CloseApplication hides it again.
        /// </summary>
        private Forms.NotifyIcon _trayIcon;
        /// <summary>
        /// Gates OpenDeviceUI and ShowTrayNotification; it is set only in
        /// IHardwareNotifier_FirstRefreshCompleted.
        /// </summary>
        private bool _firstRefreshCompleted;
        /// <summary>
        /// Null while no tray popup is open; TrayView_Closed resets it so the next OpenTrayView
        /// builds a new window.
        /// </summary>
        private TrayView _trayView;
        private AboutView _aboutView;
        /// <summary>
        /// Holds at most one open window per device view model; DeviceUI_Closed removes the entry
        /// when that window closes.
        /// </summary>
        private Dictionary<DeviceViewModel, DeviceNotificationView> _deviceNotificationViewMap;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CloseApplicationClicked;
        public event EventHandler IconClicked;
        #endregion

        #region Properties - pulling from settings manager

        /// <summary>
        /// Has no backing field. PropertyChanged for this property comes from SettingsManager's
        /// PreventNotificationsChanged event, which is wired in the constructor.
        /// </summary>
        public bool PreventNotifications
        {
            get
            {
                return SettingsManager.Instance.PreventNotifications;
            }
            set
            {
                SettingsManager.Instance.PreventNotifications = value;
            }
        }

        public bool RunAtStartup
        {
            get
            {
                return SettingsManager.Instance.RunAtStartup;
            }
            set
            {
                SettingsManager.Instance.RunAtStartup = value;
            }
        }

        public ObservableCollection<DeviceViewModel> BoundDevices { get; private set; }

        /// <summary>
        /// This value is computed, so the device added and removed handlers raise its change
        /// notification themselves.
        /// </summary>
        public bool HasBoundDevices
        {
            get
            {
                return BoundDevices.Any();
            }
        }

        #endregion

        public UIManager(IHardwareNotifier notifier)
        {
            BoundDevices = new ObservableCollection<DeviceViewModel>();
            // Keeps IsLastItem correct on every add or remove.
            BoundDevices.CollectionChanged += BoundDevices_CollectionChanged;
            _deviceNotificationViewMap = new Dictionary<DeviceViewModel, DeviceNotificationView>();

            _trayIcon = new Forms.NotifyIcon
            {
                Text = StringLibrary.ApplicationName,
                Icon = new Drawing.Icon(Resources.TrayIcon, Forms.SystemInformation.SmallIconSize)
            };
            _trayIcon.Click += TrayIcon_Clicked;

            ObserveHardwareChanges(notifier);

            SettingsManager settings = SettingsManager.Instance;
            settings.RunAtStartupChanged += SettingsManager_RunAtStartupChanged;
            settings.PreventNotificationsChanged += SettingsManager_PreventNotificationsChanged;
        }

        #region Public

        public void OpenDeviceUI(DeviceViewModel deviceViewModel, bool userInitiated)
        {
            // Before the first refresh, every request returns here, user-initiated ones included.
            // After it, automatic requests return when either the global or the per-device
            // PreventNotifications is set. For example, with global prevention on, a device
            // arrival returns here, but a click from the tray proceeds.
            if (!_firstRefreshCompleted ||
                ((SettingsManager.Instance.PreventNotifications || deviceViewModel.PreventNotifications)
                && !userInitiated))
            {
                // Explicitly ignore non-user initiated triggers
                return;
            }

            // Running executes the command item - the UI is already open 
            if (deviceViewModel.IsOpen)
                ShowNotificationView(deviceViewModel);
            else
            {
                // Runs once the definition is loaded. Because || short-circuits, a user-initiated
                // request shows the window without calling RunSavedCommand. An automatic request
                // runs the saved command first and shows the window only when no command ran.
                deviceViewModel.BeginLoadItemDefinition(() =>
                {
                    // !RunSavedCommand means no command was run, so we can open the UI
                    // Always display the UI if the action was user initiated
                    if (userInitiated || !deviceViewModel.RunSavedCommand())
                    {
                        // Queues ShowNotificationView on the application dispatcher, so the window
                        // is created through the UI dispatcher whatever thread runs the callback.
                        App.Current.Dispatcher.BeginInvoke((Action<DeviceViewModel>)ShowNotificationView, DispatcherPriority.Normal, deviceViewModel);
                    }
                });
            }
        }

        /// <summary>
        /// Stores each bound device's DefaultCommand as its saved command; devices without a
        /// default are skipped. TrayView calls this right after clearing all device settings.
        /// </summary>
        public void ResetDefaultActions()
        {
            foreach (DeviceViewModel deviceViewModel in BoundDevices)
            {
                CommandDefinition defaultCommand = deviceViewModel.DefaultCommand;
                if(defaultCommand != null)
                {
                    SettingsManager.Instance.SetDeviceSavedCommand(deviceViewModel, defaultCommand.ID, defaultCommand.Caption, true);
                }
            }
        }

        public void OpenAboutView()
        {
            // A second call reuses the open window and only brings it forward.
            if (_aboutView == null)
            {
                _aboutView = new AboutView();
                _aboutView.Closed += AboutView_Closed;
                _aboutView.Show();
            }
            _aboutView.Activate();
            _aboutView.Focus();
        }

        public void OpenTrayView()
        {
            if (_trayView == null)
            {
                _trayView = new TrayView(this);
                _trayView.Closed += TrayView_Closed;
                // Topmost keeps the popup above other windows opened from the tray.
                _trayView.Topmost = true;
                _trayView.Show();
            }
            _trayView.Activate();
            _trayView.Focus();
        }

        public void CloseApplication()
        {
            // Hides the icon before raising the event; the shutdown itself is left to subscribers
            // of CloseApplicationClicked.
            _trayIcon.Visible = false;
            CloseApplicationClicked?.Invoke(this, EventArgs.Empty);
        }

        public void ShowTrayNotification(string title, string body)
        {
            // Silently skips the call before the first refresh or when the title or body is null
            // or empty. The balloon is requested for 30000 ms.
            if (_trayIcon != null && _firstRefreshCompleted 
                && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(body))
            {
                _trayIcon.BalloonTipTitle = title;
                _trayIcon.BalloonTipText = body;
                _trayIcon.ShowBalloonTip(30000);
            }
        }

        #endregion

        #region Private

        private void ShowNotificationView(DeviceViewModel deviceViewModel)
        {
            // The first call for a device creates and shows its window; later calls only activate
            // the existing one.
            if (!_deviceNotificationViewMap.ContainsKey(deviceViewModel))
            {
                _deviceNotificationViewMap[deviceViewModel] = new DeviceNotificationView(deviceViewModel);
                _deviceNotificationViewMap[deviceViewModel].Closed += DeviceUI_Closed;
                _deviceNotificationViewMap[deviceViewModel].Show();
            }
            _deviceNotificationViewMap[deviceViewModel].Activate();
            _deviceNotificationViewMap[deviceViewModel].Focus();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the add, remove and first-refresh events are subscribed here.
        /// </summary>
        private void ObserveHardwareChanges(IHardwareNotifier notifier)
        {
            notifier.DeviceAdded += IHardwareNotifier_DeviceAdded;
            notifier.DeviceRemoved += IHardwareNotifier_DeviceRemoved;
            notifier.FirstRefreshCompleted += IHardwareNotifier_FirstRefreshCompleted;
        }

        private void IHardwareNotifier_DeviceAdded(object sender, DeviceEventArgs args)
        {
            DeviceViewModel deviceViewModel = args.DeviceViewModel;
            // Called before the device joins BoundDevices. During the initial enumeration this
            // returns at once, because the first refresh has not completed yet.
            OpenDeviceUI(deviceViewModel, userInitiated: false);
            BoundDevices.Add(deviceViewModel);
            // Raised explicitly because HasBoundDevices is derived and the BoundDevices reference
            // itself never changes.
            OnPropertyChanged("BoundDevices");
            OnPropertyChanged("HasBoundDevices");
        }

        private void IHardwareNotifier_DeviceRemoved(object sender, DeviceEventArgs args)
        {
            DeviceViewModel deviceViewModel = args.DeviceViewModel;
            // The view model is notified before it leaves the collection.
            deviceViewModel.OnDeviceRemoved();
            BoundDevices.Remove(deviceViewModel);
            OnPropertyChanged("BoundDevices");
            OnPropertyChanged("HasBoundDevices");
        }

        private void IHardwareNotifier_FirstRefreshCompleted(object sender, EventArgs args)
        {
            // Begin loading the item defintions now that UI Manager is wired for notifications
            foreach (DeviceViewModel deviceViewModel in BoundDevices)
            {
                // A null callback only loads the definitions, so devices present at startup are
                // neither auto-opened nor have their saved commands run.
                deviceViewModel.BeginLoadItemDefinition(null);
            }

            // This must be set before ShowTrayNotification below, which does nothing while the
            // flag is false.
            _firstRefreshCompleted = true;
            _trayIcon.Visible = true;
            // The "application is running" balloon appears only when the app was not launched at
            // startup.
            if (!App.RanAtStartup)
            {
                ShowTrayNotification(
                StringLibrary.ApplicationName, 
                StringLibrary.ApplicationIsRunning);
            }
        }

        private void BoundDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the last of the bound devices is marked as the last item.
            foreach (DeviceViewModel deviceViewModel in BoundDevices)
            {
                // Rescans the whole list on each change. For example, removing C from [A, B, C]
                // clears nothing but sets B to true; with an empty list the loop does not run.
                deviceViewModel.IsLastItem = deviceViewModel == BoundDevices.Last();
            }
        }

        private void SettingsManager_PreventNotificationsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("PreventNotifications");
        }

        private void SettingsManager_RunAtStartupChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("RunAtStartup");
        }

        private void AboutView_Closed(object sender, EventArgs e)
        {
            // Unsubscribes and clears the field so OpenAboutView creates a fresh window next time.
            _aboutView.Closed -= AboutView_Closed;
            _aboutView = null;
        }

        private void TrayView_Closed(object sender, EventArgs e)
        {
            _trayView.Closed -= TrayView_Closed;
            _trayView = null;
        }

        private void DeviceUI_Closed(object sender, EventArgs e)
        {
            if (sender is DeviceNotificationView deviceNotificationView)
            {
                deviceNotificationView.Closed -= DeviceUI_Closed;
                // The map key is recovered from the window's DataContext as a DeviceViewModel.
                _deviceNotificationViewMap.Remove(deviceNotificationView.DataContext as DeviceViewModel);
            }
        }

        private void TrayIcon_Clicked(object sender, EventArgs e)
        {
            // Raises IconClicked before the popup opens, then shows or activates the tray view.
            IconClicked?.Invoke(this, e);
            OpenTrayView();
        }

        #endregion
    }
}
