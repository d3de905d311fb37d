using NationalInstruments.Internal.Uixml;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A UIXML launch strategy that is specialized to also work with legacy registry entries for this 
    /// application.
    /// </summary>
    public class BackwardCompatibleLaunchStrategy : RegistryLaunchStrategy
    {
        /// <summary>
        /// Fixed application IDs from 3.X-era command entries. They are mapped to known commands
        /// only when the base lookup finds nothing.
        /// </summary>
        internal const string LegacyLV32GUID = "{3D33F10B-F3CE-417F-B39E-B952928402E9}";
        internal const string LegacyLV64GUID = "{9896C1ED-F051-4D3C-85DE-C8BDB26762BA}";
        internal const string LegacyMaxGUID = "{B2D0FDC6-6889-4AC6-AD18-D2BB0CBDA831}";
        internal const string LegacySignalExpressGUID = "{F36A7FF8-2E9F-4EEA-A21B-A37157E6E880}";

        internal const string LegacySvaGUID = "{9CA974CE-4F8E-4857-909D-4B8FC094029B}";
        internal const string LegacyTestPanel = "{9B08626F-4CFF-4A4A-9D80-2790B1510A07}";
        internal const string LegacyTestPanelPath = "nidmfpan.exe";
        internal const string LegacyELVISmxInstrumentLauncherGUID = "{40776CFC-53EF-43D1-9CC1-0A9F0D3E4799}";

        /// <summary>
        /// Extends the base's functionality to also look at old ids for Device Monitor 3.X compatibility.
        /// </summary>
        /// <param name="appID">The application ID to look up.</param>
        /// <param name="name">The name of the parameter.  Always "Path".</param>
        /// <returns>The application path, or null if not found.</returns>
        public override string LookupAppParameter(string appID, string name)
        {
            string param = base.LookupAppParameter(appID, name);
            // The base result always wins. The fallback applies only to "Path", and IDs not listed
            // below still return null.
            if (param == null && name == "Path")
            {
                switch (appID)
                {
                    case LegacyLV32GUID:
                        param = RegistryManager.LV32LegacyCommand;
                        break;
                    case LegacyLV64GUID:
                        param = RegistryManager.LV64LegacyCommand;
                        break;
                    case LegacyMaxGUID:
                        param = RegistryManager.NIMaxCommand;
                        break;
                    case LegacySignalExpressGUID:
                        param = RegistryManager.SignalExpressLegacyCommand;
                        break;
                    case LegacySvaGUID:
                        param = RegistryManager.SVALegacyCommand;
                        break;
                    case LegacyTestPanel:
                        // Maps to a bare file name rather than a registry command. IsValidPath
                        // recognizes this exact string.
                        param = LegacyTestPanelPath;
                        break;
                    case LegacyELVISmxInstrumentLauncherGUID:
                        param = RegistryManager.ELVISmxInstrumentLauncherLegacyCommand;
                        break;
                }
            }

            return param;
        }

        /// <summary>
        /// Extends the base's functionality to specifically allow the path for NI-DMF Test Panel via
        /// the legacy naming scheme.
        /// If the legacy NI-DMF Test Panel path is specified, we launch a registry query to see
        /// if DAQ software is installed.
        /// This is to be compatible with DAQmx devices version 3.X, that didn't have device-specific IDs.
        /// </summary>
        /// <param name="path">Path to be validated</param>
        /// <returns>true if path is valid, false otherwise</returns>
        public override bool IsValidPath(string path)
        {
            // Exact, case-sensitive match. The bare test panel name counts as valid only when DAQ
            // software is installed and skips the base check.
            if (path == LegacyTestPanelPath)
            {
                return RegistryManager.IsDaqInstalled;
            }

            return base.IsValidPath(path);
        }
    }
}
