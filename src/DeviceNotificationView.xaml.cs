using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Devmon.Controls;
using NationalInstruments.Internal.Media;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// Displays an event for when a device is plugged in.  Provides a list of commands to execute.
    /// </summary>
    public partial class DeviceNotificationView : CustomWindow
    {
        private DeviceViewModel _deviceViewModel;

        public DeviceNotificationView(DeviceViewModel deviceViewModel)
        {
            _deviceViewModel = deviceViewModel;
            // Marked open for the window's lifetime and reset in the Closing handler.
            _deviceViewModel.IsOpen = true;
            // Unplugging the device closes the notification. The subscription is removed on
            // Closing so the view model does not keep the closed window alive.
            _deviceViewModel.DeviceRemoved += DeviceViewModel_DeviceRemoved;
            DataContext = _deviceViewModel;

            Closing += DeviceNotificationWindow_Closing;
            InitializeComponent();
        }

        #region public properties

        public ImageSource DeviceImageCircle
        {
            get { return MediaManager.GetBitmapSourceFromBitmap(NationalInstruments.Devmon.Resources.DeviceImageCircle); }
        }

        #endregion

        #region private and protected methods

        /// <summary>
        /// Closes the notification and runs the command.
        /// </summary>
        /// <param name="commandModel">Item to execute.</param>
        /// <param name="rememberCommand">True if the command should be allowed to be the default, otherwise false.</param>
        private void RunCommand(CommandViewModel commandModel, bool rememberCommand)
        {
            // A failed or null command leaves the window open so another action can be chosen.
            if (commandModel != null && commandModel.RunCommand(_deviceViewModel.Bag, rememberCommand))
            {
                Close();
            }
        }

        private void DeviceViewModel_DeviceRemoved(object sender, System.EventArgs e)
        {
            Close();
        }

        private void DeviceNotificationWindow_Closing(object sender, CancelEventArgs e)
        {
            Closing -= DeviceNotificationWindow_Closing;
            _deviceViewModel.DeviceRemoved -= DeviceViewModel_DeviceRemoved;
            // Cleared last, after the handlers are removed.
            _deviceViewModel.IsOpen = false;
        }

        #endregion

        #region UI events

        /// <summary>
        /// Called when a command is clicked on to run.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Sender event args.</param>
        private void RunCommand_Clicked(object sender, RoutedEventArgs e)
        {
            // The same handler serves the split button and its menu item. Tag holds the bound
            // command, and anything else gives null, which runs nothing.
            SplitButton splitButton = sender as SplitButton;
            if (splitButton != null)
            {
                RunCommand(splitButton.Tag as CommandViewModel, false);
            }
            else
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    RunCommand(menuItem.Tag as CommandViewModel, false);
                }
            }
        }

        /// <summary>
        /// Called when a command is clicked on to run, and should be saved as the default action.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Sender event args.</param>
        private void AlwaysRunCommand_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                RunCommand(menuItem.Tag as CommandViewModel, true);
            }
        }

        /// <summary>
        /// Called when the notification should be closed.  Nothing should be executed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Sender event args.</param>
        private void DoNothing_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called when the notification should be closed.  Nothing should be executed.
        /// This should also be remembered as the default action.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Sender event args.</param>
        private void AlwaysDoNothing_Clicked(object sender, RoutedEventArgs e)
        {
            // Silences only this device, unlike PreventNotifications_Clicked, which applies to all
            // devices.
            SettingsManager.Instance.SetShouldDevicePreventNotifications(_deviceViewModel, true);
            Close();
        }

        /// <summary>
        /// Called when no more notifications should be allowed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Sender event args.</param>
        private void PreventNotifications_Clicked(object sender, RoutedEventArgs e)
        {
            // Global switch affecting every device, not just this one.
            SettingsManager.Instance.PreventNotifications = true;
            Close();
        }

        #endregion
    }
}
