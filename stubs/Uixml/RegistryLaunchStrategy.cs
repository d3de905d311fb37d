// Stand-in for the command-definition library's launch strategy: finds where an application
// that a launch command names by its app ID is installed.
using System.IO;
using Microsoft.Win32;

namespace NationalInstruments.Internal.Uixml
{
    public class RegistryLaunchStrategy
    {
        /// <summary>
        /// Each application's values stand under this key plus its app ID, in HKLM's 32-bit view.
        /// </summary>
        public const string ApplicationsKey = @"Software\National Instruments\Common\uixml\Applications\";

        /// <summary>
        /// The registry value <paramref name="name"/> of the app ID's key, or null when absent.
        /// </summary>
        public virtual string LookupAppParameter(string appID, string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(ApplicationsKey + appID))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        public virtual bool IsValidPath(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
