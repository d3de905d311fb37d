/*
 * Wraps one UIXML command definition for a device and gives the view three things: an icon name
 * chosen from the command ID suffix or the action type, a flag telling whether this command is the
 * device's saved default, and a method that runs it. Running the command opens a URL or starts a
 * process, and can store the command as the device's default through the settings singleton. The
 * constructor subscribes to the singleton's DeviceSettingsChanged event, and the handler re-raises
 * IsDefaultCommand when the event names this device's model and serial. Only Dispose() removes
 * that subscription, because the finalizer path skips it.
 */
using System;
using System.Diagnostics;
using NationalInstruments.Internal.Uixml;
using NationalInstruments.Internal.Uixml.ObjectModel;
using NationalInstruments.SystemApi;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// View model class for <c>CommandDefinitions</c>.
    /// </summary>
    public class CommandViewModel : CommandModel, IDisposable
    {
        private const string TestPanelIdSuffix = "testpanel";
        private const string DevicePinoutsIdSuffix = "devicepinouts";
        private const string DocumentationIdSuffix = "documentation";
        private const string LabviewIdSuffix = "labview";

        private const string MeasurementIdSuffix = "measurement";
        private const string AutomateMeasureIdSuffix = "automatemeasure";
        private const string CalibrateIdSuffix = "calibrate";
        private const string ConfigureIdSuffix = "configure";

        private bool _disposed = false;
        private DeviceViewModel _deviceViewModel;

        /// <summary>
        /// Initializes a class instance and sets the class member variables.
        /// </summary>
        /// <param name="commandDefinition">The command definition to create a <c>CommandModel</c> from.</param>
        /// <param name="deviceViewModel">The device view model associated with holding this command definition.</param>
        public CommandViewModel(CommandDefinition commandDefinition, DeviceViewModel deviceViewModel)
            : base(commandDefinition)
        {
            SettingsManager.Instance.DeviceSettingsChanged += SettingsManager_PropertyChanged;
            _deviceViewModel = deviceViewModel;
        }

        /// <summary>
        /// Called when the command view model is finalized.
        /// </summary>
        ~CommandViewModel()
        {
            Dispose(false);
        }

        #region public properties

        public bool IsDefaultCommand
        {
            get
            {
                // Looks up the saved default on every read instead of caching it, so after a
                // settings change the PropertyChanged notification makes the view fetch the
                // current value.
                String defaultCommandId = SettingsManager.Instance.GetDeviceSavedCommandID(_deviceViewModel.ModelNumber, _deviceViewModel.Serial);
                return this.CommandDefinition.ID == defaultCommandId;
            }
        }

        public String IconName
        {
            get
            {
                string name = string.Empty;
                // The checks run in this order and the first match wins, and ID suffixes come
                // before action types, so a launch action whose ID ends in "labview" gets
                // LabviewIcon rather than LaunchIcon.
                if (this.CommandDefinition.ID.EndsWith(LabviewIdSuffix))
                {
                    name = "LabviewIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(MeasurementIdSuffix))
                {
                    name = "QuickMeasurementIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(AutomateMeasureIdSuffix))
                {
                    name = "ProgramAutomateMeasurementIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(CalibrateIdSuffix))
                {
                    name = "CalibrateIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(ConfigureIdSuffix))
                {
                    name = "ConfigureIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(TestPanelIdSuffix))
                {
                    name = "TestpanelIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(DevicePinoutsIdSuffix))
                {
                    name = "PinoutsIcon";
                }
                else if (this.CommandDefinition.ID.EndsWith(DocumentationIdSuffix))
                {
                    name = "DocumentationIcon";
                }
                else if (this.CommandDefinition.Action is BrowseAction)
                {
                    name = "BrowseIcon";
                }
                else if (this.CommandDefinition.Action is LaunchAction)
                {
                    name = "LaunchIcon";
                }

                // Stays empty when no suffix matches and the action is neither a browse nor a
                // launch action.
                return name;
            }
        }

        #endregion

        #region public methods        

        /// <summary>
        /// Returns false only for a null definition or a thrown exception; an action that is
        /// neither browse nor launch starts nothing but still returns true.
        /// </summary>
        public bool RunCommand(PropertyBag bag, bool rememberCommand)
        {
            if (null == CommandDefinition)
            {
                Debug.Assert(false, "The command definition is null.");
                return false;
            }

            try
            {
                CommandAction action = CommandDefinition.Action;
                if (action is BrowseAction)
                {
                    // The URL built from the bag must be absolute, so a relative or malformed one
                    // throws here and the method returns false.
                    Uri uri = new Uri(((BrowseAction)action).GetUrl(bag), UriKind.Absolute);
                    Process.Start(uri.ToString());
                }
                else if (action is LaunchAction)
                {
                    LaunchAction launchAction = (LaunchAction)action;

                    String path = launchAction.Path;

                    String arguments = launchAction.GetArguments(bag);
                    // When there are no arguments the one-parameter overload is used, so an empty
                    // argument string is never passed to the process.
                    if (String.IsNullOrEmpty(arguments))
                    {
                        Process.Start(path);
                    }
                    else
                    {
                        Process.Start(path, arguments);
                    }
                }

                if (rememberCommand)
                {
                    // Reached only after the launch call returns without an exception, because any
                    // exception jumps to the catch and nothing is saved.
                    SettingsManager.Instance.SetDeviceSavedCommand(_deviceViewModel, CommandDefinition.ID, Caption, false);
                }

                return true;
            }
            catch (Exception e)
            {
                // Debug builds assert here, while other builds only report the failure to the
                // caller through the false result.
                Debug.Assert(false, "Failed to execute command.", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Called when we are done with the command view model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region private and protected methods

        /// <summary>
        /// Called when we are done with the command view model.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup runs only when called from Dispose(), not from the finalizer, and
            // _disposed is set on both paths so a second Dispose() does nothing.
            if ((!this._disposed) && (disposing))
            {
                _deviceViewModel = null;
                SettingsManager.Instance.DeviceSettingsChanged -= SettingsManager_PropertyChanged;
            }

            this._disposed = true;
        }

        private void SettingsManager_PropertyChanged(object sender, DeviceSettingsEventArgs e)
        {
            // If the event is for a previous version of this class that had the same values for Model and Serial, then update the display.
            if (e.ModelNumber == _deviceViewModel.ModelNumber && e.Serial == _deviceViewModel.Serial)
            {
                OnPropertyChanged("IsDefaultCommand");
            }
        }

        #endregion
    }
}
