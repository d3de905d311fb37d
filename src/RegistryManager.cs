/*
 * Reads and writes a few fixed registry values and turns them into install checks, a base
 * directory and executable paths. Every read goes through GetKeyValue, which returns null when the
 * subkey or value is absent and disposes both keys before returning. Most values come from the
 * 32-bit view of LocalMachine. LV64LegacyCommand reads the 64-bit view, and RunAtStartup reads and
 * writes CurrentUser. The properties that build a path with Path.Combine return null instead of a
 * partial path when the directory value is missing or empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Win32;

namespace NationalInstruments.Devmon
{
    public static class RegistryManager
    {
        #region Constants

        // Check if DAQmx is installed
        private const string DAQCurrentVersionRegistry = @"Software\National Instruments\NI-DAQmx\CurrentVersion";

        // Path to DAQmx folder
        private const string DAQCurrentVersionRegistryPathKey = "Path";

        // DevMon
        private const string DevmonRegistry = @"Software\National Instruments\NI Device Monitor\CurrentVersion";

        // Run at startup
        private const string DevmonRegistryStartupKey = "RunAtStartup";

        // NI Common Installer
        private const string NICommonInstallerRegistry = @"Software\National Instruments\Common\Installer\";

        // NI Common Installer NIDir Key
        private const string NICommonInstallerRegistryNIDirKey = "NIDIR";

        // NI MAX
        private const string NIMaxRegistry = @"Software\National Instruments\Measurement & Automation Explorer\";

        // NI MAX Command
        private const string NIMaxRegistryCommandKey = "Command";

        // Check if LabVIEW version is installed
        private const string LabviewCurrentVersionRegistry = @"Software\National Instruments\LabVIEW\CurrentVersion";

        // Path to LabVIEW folder
        private const string LabviewCurrentVersionRegistryPathKey = "Path";

        // LabVIEW exe name
        private const string LabviewExe = "LabVIEW.exe";

        // Check if SignalExpress is installed
        private const string SignalExpressRegistry = @"Software\National Instruments\SignalExpress\";

        // Path To SignalExpress folder
        private const string SignalExpressRegistryPathKey = "Path";

        // Check if SV Assistant is installed
        private const string SVAssistantRegistry = @"Software\National Instruments\Sound and Vibration Assistant\";

        // Path To SV Assistant Key
        private const string SVAssistantRegistryPathKey = "ExePath";

        // SV Assistant exe name
        private const string SVAssistantExe = "SVAssistant.exe";

        // Check for the NI-DAQ version
        private const string NIDAQCurrentVersionRegistry = @"Software\National Instruments\NI-DAQ\CurrentVersion";

        // Path to NI-DAQ folder
        private const string NIDAQCurrentVersionRegistryPathKey = "Path";

        // Path to the HWConfig folder
        private const string cDAQGUIExe = "HWConfig\\cDAQGUI.exe";

        /// <summary>
        /// Written in upper-case SOFTWARE, unlike the other paths. Registry key names are
        /// case-insensitive, so the lookup behaves the same.
        /// </summary>
        private const string ELVISmxInstrumentLauncherRegistry = @"SOFTWARE\National Instruments\NI-DAQmx\nidevmon\customApps\NI ELVISmx Instrument Launcher";

        private const string ELVISmxInstrumentLauncherRegistryPathKey = "Path";

        #endregion

        #region Public Static

        #region Properties

        /// <summary>
        /// Counts as installed whenever the Path value exists, whatever its content. An empty
        /// string still yields true.
        /// </summary>
        public static bool IsDaqInstalled
        {
            get
            {
                return GetKeyValue(RegistryHive.LocalMachine, DAQCurrentVersionRegistry,
                DAQCurrentVersionRegistryPathKey, RegistryView.Registry32) != null;
            }
        }

        /// <summary>
        /// Null when the key or value is missing. A stored value that is not a string makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public static string NIDirectory
        {
            get
            {
                return (string)GetKeyValue(RegistryHive.LocalMachine, NICommonInstallerRegistry,
                    NICommonInstallerRegistryNIDirKey, RegistryView.Registry32);
            }
        }

        /// <summary>
        /// Returned exactly as stored, with no check that the command exists.
        /// </summary>
        public static string NIMaxCommand
        {
            get
            {
                return (string)GetKeyValue(RegistryHive.LocalMachine, NIMaxRegistry,
                    NIMaxRegistryCommandKey, RegistryView.Registry32);
            }
        }

        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.IO.Path.Combine(System.String,System.String)",
            Justification = "Executables should be localized based on the file name, not the path to the file.")]
        public static string LV32LegacyCommand
        {
            get
            {
                var labview32Dir = (string)GetKeyValue(RegistryHive.LocalMachine, LabviewCurrentVersionRegistry,
                    LabviewCurrentVersionRegistryPathKey, RegistryView.Registry32);

                // Example: a directory value D yields D joined with LabviewExe. A null or empty
                // value yields null.
                return string.IsNullOrEmpty(labview32Dir) ? null : Path.Combine(labview32Dir, LabviewExe);
            }
        }

        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.IO.Path.Combine(System.String,System.String)",
            Justification = "Executables should be localized based on the file name, not the path to the file.")]
        public static string LV64LegacyCommand
        {
            get
            {
                // On a 32-bit OS a Registry64 request falls back to the 32-bit view, which would
                // duplicate LV32LegacyCommand. Returning null first avoids that.
                if (!Environment.Is64BitOperatingSystem)
                {
                    return null;
                }

                var labview64Dir = (string)GetKeyValue(RegistryHive.LocalMachine, LabviewCurrentVersionRegistry,
                    LabviewCurrentVersionRegistryPathKey, RegistryView.Registry64);

                return string.IsNullOrEmpty(labview64Dir) ? null : Path.Combine(labview64Dir, LabviewExe);
            }
        }

        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.IO.Path.Combine(System.String,System.String)",
            Justification = "Executables should be localized based on the file name, not the path to the file.")]
        public static string SignalExpressLegacyCommand
        {
            get
            {
                var registryValue = (string)GetKeyValue(RegistryHive.LocalMachine, SignalExpressRegistry,
                    SignalExpressRegistryPathKey, RegistryView.Registry32);

                string nidaqDir = null;
                // The first value only serves as a presence check; its content is never used. The
                // path comes from the NIDAQCurrentVersionRegistry directory plus cDAQGUIExe, and
                // is null if either value is missing or empty.
                if (!string.IsNullOrEmpty(registryValue))
                {
                    // use NI-DAQ dir
                    nidaqDir = (string)GetKeyValue(RegistryHive.LocalMachine, NIDAQCurrentVersionRegistry,
                        NIDAQCurrentVersionRegistryPathKey, RegistryView.Registry32);
                }

                return string.IsNullOrEmpty(nidaqDir) ? null : Path.Combine(nidaqDir, cDAQGUIExe);
            }
        }

        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.IO.Path.Combine(System.String,System.String)",
            Justification = "Executables should be localized based on the file name, not the path to the file.")]
        public static string SVALegacyCommand
        {
            get
            {
                var svaDir = (string)GetKeyValue(RegistryHive.LocalMachine, SVAssistantRegistry,
                    SVAssistantRegistryPathKey, RegistryView.Registry32);

                // Joins the ExePath directory with SVAssistantExe, or returns null when that value
                // is missing or empty.
                return string.IsNullOrEmpty(svaDir) ? null : Path.Combine(svaDir, SVAssistantExe);
            }
        }

        public static string ELVISmxInstrumentLauncherLegacyCommand
        {
            get
            {
                var elvisDir = (string)GetKeyValue(RegistryHive.LocalMachine,
                    ELVISmxInstrumentLauncherRegistry,
                    ELVISmxInstrumentLauncherRegistryPathKey, RegistryView.Registry32);

                // Returned as a whole, not joined with an executable name. Only an empty string is
                // mapped to null.
                return string.IsNullOrEmpty(elvisDir) ? null : elvisDir;
            }
        }

        public static bool RunAtStartup
        {
            get
            {
                var value = GetKeyValue(RegistryHive.CurrentUser, DevmonRegistry,
                    DevmonRegistryStartupKey, RegistryView.Registry32);

                // A missing value counts as enabled, so startup is on by default. The setter
                // stores 0 or 1, which Convert.ToBoolean reads as false or true.
                return value == null || Convert.ToBoolean(value);
            }
            // Convert.ToInt32 turns the flag into 1 or 0, which SetValue stores as a DWORD.
            // CreateSubKey makes the key under CurrentUser if it does not exist.
            set { SetKeyValue(RegistryHive.CurrentUser, DevmonRegistry, DevmonRegistryStartupKey, Convert.ToInt32(value), RegistryView.Registry32); }
        }

        #endregion

        #endregion

        #region Private Static

        /// <summary>
        /// CreateSubKey opens the path, or creates it, with write access. The null check skips the
        /// write if no key is returned. Every caller passes the view explicitly.
        /// </summary>
        private static void SetKeyValue(RegistryHive hive, string registryPath, string lookupKey, object value, RegistryView view = RegistryView.Registry32)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.CreateSubKey(registryPath))
            {
                if (key != null)
                {
                    key.SetValue(lookupKey, value);
                }
            }
        }

        /// <summary>
        /// OpenSubKey opens read-only. A missing subkey gives null here, and GetValue also returns
        /// null for a missing value name, so callers need only a null check.
        /// </summary>
        private static object GetKeyValue(RegistryHive hive, string registryPath, string lookupKey, RegistryView view = RegistryView.Registry32)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(registryPath))
            {
                return key == null ? null : key.GetValue(lookupKey);
            }
        }

        #endregion
    }
}
