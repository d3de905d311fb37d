/*
 * Holds the global notification switch and the per-device settings list; a new instance starts
 * with notifications allowed and an empty list.
 */
using System.Collections.Generic;

namespace NationalInstruments.Devmon
{
    public class UserSettings
    {
        public bool PreventNotifications { get; set; }

        public List<DeviceSettings> DevicesSettings { get; set; }

        public UserSettings()
        {
            PreventNotifications = false;
            DevicesSettings = new List<DeviceSettings>();
        }
    }
}
