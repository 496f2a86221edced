// Stand-in for WMI (System.Management), which this host lacks: the classes' instances come from a
// JSON repository, {"Win32_BIOS": [{"SerialNumber": "..."}], ...}, read from the file that the
// environment variable WMI_REPOSITORY names, or else wmi.json beside the program. A query gives
// the instances of the class named after FROM; a property an instance lacks reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    internal static class Repository
    {
        public static List<ManagementObject> Instances(string className)
        {
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.json");
            if (!File.Exists(path))
                throw new ManagementException("Invalid namespace: no repository at " + path);
            var instances = JObject.Parse(File.ReadAllText(path))[className] as JArray;
            if (instances == null)
                throw new ManagementException("Invalid class " + className);
            return instances.Select(instance => new ManagementObject((JObject)instance)).ToList();
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }
        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly JObject _values;
        internal PropertyDataCollection(JObject values) { _values = values; }
        public PropertyData this[string propertyName]
        {
            get { var token = _values[propertyName] as JValue; return new PropertyData(token == null ? null : token.Value); }
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(JObject values) { Properties = new PropertyDataCollection(values); }
        public PropertyDataCollection Properties { get; private set; }
        public object this[string propertyName] => Properties[propertyName].Value;
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(JObject values) : base(values) { }

        public object InvokeMethod(string methodName, object[] args)
        {
            throw new NotSupportedException("The WMI stand-in holds no methods: " + methodName);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;
        internal ManagementObjectCollection(List<ManagementObject> objects) { _objects = objects; }
        public int Count => _objects.Count;
        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(_objects.GetEnumerator());
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator
        {
            private List<ManagementObject>.Enumerator _inner;
            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner) { _inner = inner; }
            public ManagementBaseObject Current => _inner.Current;
            object IEnumerator.Current => Current;
            public bool MoveNext() => _inner.MoveNext();
            public void Reset() { throw new NotSupportedException(); }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string _query;
        public ManagementObjectSearcher(string scope, string query) { _query = query; }

        public ManagementObjectCollection Get()
        {
            Match from = Regex.Match(_query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!from.Success)
                throw new ManagementException("Invalid query " + _query);
            return new ManagementObjectCollection(Repository.Instances(from.Groups[1].Value));
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _className;
        /// <summary>
        /// The path may name the namespace before a colon: root\cimv2:Win32_BIOS.
        /// </summary>
        public ManagementClass(string path) { _className = path.Substring(path.LastIndexOf(':') + 1); }
        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(Repository.Instances(_className));
        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// A DMTF time, yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes, as local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(time.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }
    }
}
