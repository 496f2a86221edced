using System;

namespace IXVEVO.ActiveHealth.Commons.Objects.Attributes
{
    /// <summary>
    /// The key ("7.2") under which a data class is written in an event's list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DataClassKeyAttribute : Attribute
    {
        public string Key { get; private set; }

        public DataClassKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
