// Stand-in for the hardware system API's device host. There is no hardware here: the devices are
// the elements of an XML file named by the DEVMON_DEVICES environment variable, for example
//   <Devices><Device DriverItemName0="Dev1" ModelName="USB-1" ModelNumber="12345" SerialNumber="01A" /></Devices>
// Each attribute is named after an AttributeTag. DriverItemName0 identifies a device from one
// refresh to the next. A missing file lists no devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.SystemApi.Hardware
{
    public class HardwareItemEventArgs : EventArgs
    {
        public PropertyBag Item { get; set; }
    }

    public class HardwareManager
    {
        public const string DevicesFileVariable = "DEVMON_DEVICES";

        private static readonly HardwareManager _localInstance = new HardwareManager();
        private readonly Dictionary<string, PropertyBag> _items = new Dictionary<string, PropertyBag>();

        public event EventHandler<HardwareItemEventArgs> ItemAdded;
        public event EventHandler<HardwareItemEventArgs> ItemRemoved;
        public event EventHandler RefreshAllComplete;

        public static HardwareManager LocalInstance
        {
            get { return _localInstance; }
        }

        /// <summary>
        /// Reads the devices file and reports what changed since the last refresh, all on the
        /// calling thread. The flag the callers pass has no effect here.
        /// </summary>
        public void StartRefreshAll(bool refreshAll)
        {
            var listed = ReadDevices();
            foreach (var name in _items.Keys.Where(name => !listed.ContainsKey(name)).ToList())
            {
                var bag = _items[name];
                _items.Remove(name);
                ItemRemoved?.Invoke(this, new HardwareItemEventArgs { Item = bag });
            }
            foreach (var device in listed)
            {
                PropertyBag bag;
                var isNew = !_items.TryGetValue(device.Key, out bag);
                if (isNew)
                {
                    bag = _items[device.Key] = new PropertyBag();
                }
                // On a known device, setting a value raises the bag's own changed, added or removed
                // event.
                foreach (AttributeTag tag in Enum.GetValues(typeof(AttributeTag)))
                {
                    object value;
                    device.Value.TryGetValue(tag, out value);
                    bag[tag] = value;
                }
                if (isNew)
                {
                    ItemAdded?.Invoke(this, new HardwareItemEventArgs { Item = bag });
                }
            }
            RefreshAllComplete?.Invoke(this, EventArgs.Empty);
        }

        private static Dictionary<string, Dictionary<AttributeTag, object>> ReadDevices()
        {
            var devices = new Dictionary<string, Dictionary<AttributeTag, object>>();
            var path = Environment.GetEnvironmentVariable(DevicesFileVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return devices;
            }
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var values = new Dictionary<AttributeTag, object>();
                foreach (var attribute in element.Attributes())
                {
                    AttributeTag tag;
                    if (Enum.TryParse(attribute.Name.LocalName, out tag))
                    {
                        values[tag] = tag == AttributeTag.ModelNumber
                            ? (object)uint.Parse(attribute.Value, CultureInfo.InvariantCulture)
                            : attribute.Value;
                    }
                }
                object name;
                values.TryGetValue(AttributeTag.DriverItemName0, out name);
                devices[(string)name ?? string.Empty] = values;
            }
            return devices;
        }
    }
}
