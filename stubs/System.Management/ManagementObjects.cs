// Stands in for the WMI object classes of System.Management (ManagementBaseObject,
// ManagementObject, ManagementObjectCollection, PropertyData, PropertyDataCollection, CimType,
// ManagementException): property bags filled by the stand-in searcher and event watcher.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// CIM type of a property (numbering as in WMI).
    /// </summary>
    public enum CimType
    {
        None = 0,
        String = 8,
        Object = 13,
        UInt16 = 18
    }

    public class ManagementException : SystemException
    {
        public ManagementException()
        {
        }

        public ManagementException(string message) : base(message)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value, CimType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public string Name { get; }

        public object Value { get; }

        public CimType Type { get; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> properties = new List<PropertyData>();

        /// <summary>
        /// Property names are case-insensitive, as in WMI.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData property = Find(propertyName);
                if (property == null)
                    throw new ManagementException("Not found");
                return property;
            }
        }

        internal PropertyData Find(string name)
        {
            return properties.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(PropertyData property)
        {
            properties.Add(property);
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An instance or event: its class name and its properties.
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(string class_name)
        {
            Class_name = class_name;
            Properties = new PropertyDataCollection();
        }

        internal string Class_name { get; }

        public PropertyDataCollection Properties { get; }

        /// <summary>
        /// The property's value; an unknown name throws ManagementException ("Not found").
        /// </summary>
        public object this[string propertyName] => Properties[propertyName].Value;

        internal void Add(string name, object value, CimType type)
        {
            Properties.Add(new PropertyData(name, value, type));
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string class_name) : base(class_name)
        {
        }
    }

    /// <summary>
    /// The result of ManagementObjectSearcher.Get; enumerates ManagementObject items.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            this.objects = objects.ToList();
        }

        public int Count => objects.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
