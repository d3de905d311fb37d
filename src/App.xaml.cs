using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// Provides the entry point for Device Monitor. 
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The "Local\" prefix scopes the named event to the current session, so there is one
        /// running instance per logged-on session.
        /// </summary>
        private const string EventWaitHandleID = @"Local\ni_device_monitor_instance_opened";
        private static EventWaitHandle _waitHandle;

        private static UIManager _UIManager = null;
        private static readonly object _UIManagerLock = new object();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Because we are using late binding versioning, we need to manually migrate Device Monitor 3.X settings.
            SettingsManager settingsManager = SettingsManager.Instance;
            settingsManager.UpgradeSettingsIfNeeded();

            NotificationManager notificationManager = NotificationManager.Instance;
            lock (_UIManagerLock)
            {
                _UIManager = new UIManager(notificationManager);
                _UIManager.CloseApplicationClicked += delegate { Application.Current.Shutdown(); return; };
                _UIManager.IconClicked += delegate { notificationManager.RefreshPropertyBags(); return; };
            }
            notificationManager.DeviceAdded += settingsManager.NotificationManager_DeviceChanged;
            notificationManager.DeviceChanged += settingsManager.NotificationManager_DeviceChanged;
            // Started only after the UI manager exists and the settings handlers are attached, so
            // devices reported right away are both shown and recorded.
            notificationManager.Start();

            base.OnStartup(e);
        }

        /// <summary>
        /// Sets up an event handler for when another Device Monitor instance is started.
        /// </summary>
        /// <param name="args">Command line arguments we can use to determine if we should launch the Device Monitor.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            RanAtStartup = args.Contains("--startup");
            // A startup launch with run-at-startup turned off exits before the named event is
            // created, so it never takes the instance slot or signals a running instance.
            if (RanAtStartup && !SettingsManager.Instance.RunAtStartup)
                return;

            // Create a resource lock so that only one instance of the Device Monitor can run at a time.
            var sidRule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSid, null),
                                                        EventWaitHandleRights.FullControl,
                                                        AccessControlType.Allow);
            var sec = new EventWaitHandleSecurity();
            sec.AddAccessRule(sidRule);
            bool createNew;
            // AutoReset means each Set releases exactly one wait, so each extra launch yields one
            // notification. createNew is false when another process already owns the event.
            _waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, EventWaitHandleID, out createNew, sec);

            // If Device Monitor is already running (createNew is false) we signal it and immediately exit
            // Otherwise we spawn a waiting thread and continue on
            if (!createNew)
            {
                // Wakes EventWaitHandler in the running instance; this process then exits without
                // creating an App.
                _waitHandle.Set();
                return;
            }
            else
            {
                Thread listenThread = new Thread(new ThreadStart(EventWaitHandler));
                listenThread.Start();

                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }

        /// <summary>
        /// This function monitors for when we've received a signal that
        /// another instance of Device Monitor has been started.
        /// When this happens we force show a notification.
        /// </summary>
        [STAThread]
        private static void EventWaitHandler()
        {
            // Background, so this endless wait loop does not keep the process alive after
            // Shutdown.
            Thread.CurrentThread.IsBackground = true;
            while (_waitHandle.WaitOne())
            {
                lock (_UIManagerLock)
                {
                    // _UIManager is only set in OnStartup. A signal that arrives earlier is
                    // consumed with no notification, and this check also keeps Application.Current
                    // from being used before the App exists.
                    if (_UIManager != null)
                    {
                        // The tray notification belongs to the UI thread, so the call is queued on
                        // its dispatcher.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            _UIManager.ShowTrayNotification(StringLibrary.ApplicationName, StringLibrary.ApplicationIsAlreadyRunning);
                            return;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Flag to indicate if this application has run at startup.
        /// </summary>
        public static bool RanAtStartup = false;
    }
}
