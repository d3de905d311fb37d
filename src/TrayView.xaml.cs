/*
 * Tray popup window bound to a UIManager. On load it places itself beside the cursor inside the
 * work area, and it closes on Escape or whenever it loses activation. Its buttons forward to
 * UIManager or SettingsManager. The _preventClosing flag keeps the window open while a
 * confirmation dialog holds focus or while the application shuts down. Closing drops the UIManager
 * reference and the data context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using NationalInstruments.Devmon.Controls;
using NationalInstruments.Internal.Uixml;

namespace NationalInstruments.Devmon
{
    public partial class TrayView : TrayWindow
    {
        private UIManager _uiManager;
        /// <summary>
        /// True while losing activation must not close the window; TrayWindow_Deactivated checks
        /// it.
        /// </summary>
        private bool _preventClosing;

        public TrayView(UIManager uiManager)
        {
            _uiManager = uiManager;
            DataContext = uiManager;
            InitializeComponent();
            PreviewKeyDown += TrayWindow_PreviewKeyDown;
        }

        private void TrayWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void TrayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Start window in mouse x/y position, kept inside the work area
            WindowStartupLocation = WindowStartupLocation.Manual;
            Rect workArea = SystemParameters.WorkArea;
            // The cursor is in physical pixels; the work area and the window are in device-independent units.
            Point cursor = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice
                .Transform(new Point(Forms.Cursor.Position.X, Forms.Cursor.Position.Y));
            // Example with a work area from 0 to 1920 and a Width of 300: a cursor at x 1900 gives
            // left 1750, which is capped to leftMax 1620; a cursor at x 100 gives -50, which is
            // raised to 0.
            double leftMax = workArea.Right - Width;
            double left = cursor.X - (Width / 2);
            if (left < workArea.Left) left = workArea.Left;

            this.Left = Math.Min(left, leftMax);
            double topMax = workArea.Bottom - ActualHeight;
            // A cursor in the upper half of the work area puts the window at the top edge;
            // otherwise the window's bottom sits on the work area's bottom edge.
            Top = cursor.Y < (workArea.Bottom / 2) ? workArea.Top : topMax;
        }

        private void TrayWindow_Closing(object sender, CancelEventArgs e)
        {
            _uiManager = null;
            DataContext = null;
        }

        private void TrayWindow_Deactivated(object sender, EventArgs e)
        {
            if (!_preventClosing)
            {
                Close();
            }
        }

        private void ResetAll_Clicked(object sender, RoutedEventArgs e)
        {
            // The message box takes activation from this window, which raises Deactivated; without
            // this flag the window would close in the middle of the dialog.
            _preventClosing = true;
            var result = MessageBox.Show( 
                StringLibrary.ResetActionsDescription, 
                StringLibrary.ResetActionsTitle, 
                MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                SettingsManager.Instance.RemoveAllDeviceSettings();
                _uiManager.ResetDefaultActions();
            }

            _preventClosing = false;
        }

        private void RemoveDeviceSettings_Clicked(object sender, RoutedEventArgs e)
        {
            if (((RemoveActionButton)sender).Tag is DeviceViewModel deviceViewModel)
            {
                // The button's Tag carries the view model of the device row. Marking the event
                // handled keeps the click from routing further up.
                SettingsManager.Instance.RemoveSavedCommand(deviceViewModel.ModelNumber, deviceViewModel.Serial);
                e.Handled = true;
            }
        }

        private void OpenDeviceUI_Clicked(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                DeviceViewModel deviceViewModel = button.Tag as DeviceViewModel;
                // Passing userInitiated as true makes OpenDeviceUI ignore notification suppression
                // and show the device window, as long as the first hardware refresh has completed.
                _uiManager.OpenDeviceUI(deviceViewModel, true);
            }
        }

        private void About_Clicked(object sender, RoutedEventArgs e)
        {
            _uiManager.OpenAboutView();
        }

        private void CloseApp_Clicked(object sender, RoutedEventArgs e)
        {
            // Set first, so a deactivation during shutdown does not call Close on this window.
            _preventClosing = true;
            _uiManager.CloseApplication();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Opens the settings button's own context menu below it on a normal left click.
                ContextMenu contextMenu = button.ContextMenu;
                contextMenu.PlacementTarget = button;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;
                e.Handled = true;
            }
        }
    }
}
