// Stand-in for the hardware system API's property bag: the values one device reports, keyed by
// attribute tag, with an event for each value that changes, appears or goes away.
using System;
using System.Collections.Generic;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// The attributes a device reports. ModelNumber is stored as a uint, the others as strings.
    /// </summary>
    public enum AttributeTag
    {
        DriverUserAlias0,
        DriverItemName0,
        ModelName,
        ModelNumber,
        SerialNumber
    }

    public class PropertyEventArgs : EventArgs
    {
        public AttributeTag TagID { get; set; }
    }

    public class PropertyBag
    {
        private readonly Dictionary<AttributeTag, object> _properties = new Dictionary<AttributeTag, object>();

        public event EventHandler<PropertyEventArgs> PropertyChanged;
        public event EventHandler<PropertyEventArgs> PropertyAdded;
        public event EventHandler<PropertyEventArgs> PropertyRemoved;

        /// <summary>
        /// The stored object, or null when the bag does not hold the tag. Setting null removes the
        /// value; each real change raises PropertyAdded, PropertyChanged or PropertyRemoved.
        /// </summary>
        public object this[AttributeTag tag]
        {
            get
            {
                object value;
                return _properties.TryGetValue(tag, out value) ? value : null;
            }
            set
            {
                object old = this[tag];
                if (Equals(old, value))
                {
                    return;
                }
                EventHandler<PropertyEventArgs> handler;
                if (value == null)
                {
                    _properties.Remove(tag);
                    handler = PropertyRemoved;
                }
                else
                {
                    _properties[tag] = value;
                    handler = old == null ? PropertyAdded : PropertyChanged;
                }
                handler?.Invoke(this, new PropertyEventArgs { TagID = tag });
            }
        }

        public object GetPropertyOrDefault(AttributeTag tag, object defaultValue)
        {
            return this[tag] ?? defaultValue;
        }
    }
}
