// Stand-in for the support framework's common library (IXVEVO.SupportFramework.Common.dll): the
// action items that the framework's service hands out, each read from one registry key of the
// service stand-in (stubs/SupportFrameworkServiceManager.cs). Only the members that callers read.
using System.Collections.Generic;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.DORDALIOIssues
{
    public enum ActionTypeEnum
    {
        None,
        Update,
        Message,
        INFO
    }

    /// <summary>An issue, update or message of the computer; its values are those of its key.</summary>
    public class ActionItemBase
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ActionItemBase(RegistryKey key)
        {
            _values["Guid"] = key.Name.Substring(key.Name.LastIndexOf('\\') + 1);
            foreach (string name in key.GetValueNames())
                _values[name] = key.GetValue(name).ToString();
        }

        protected string Value(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public string Guid { get { return Value("Guid"); } }
        // Type and importance are never null, as the framework's enums are not.
        public ActionTypeEnum ActionType { get { ActionTypeEnum type; return System.Enum.TryParse(Value("ActionType"), out type) ? type : ActionTypeEnum.None; } }
        public string ActionImportance { get { return Value("ActionImportance") ?? ""; } }
        public bool IsApplicable { get { return Value("IsApplicable") != "0"; } }
        public string PersistantTime { get { return Value("PersistantTime"); } }
        public string Activity { get { return Value("Activity"); } }
        public string SPSize { get { return Value("SPSize"); } }
        public string Symptom { get { return Value("Symptom"); } }
    }
}

namespace IXVEVO.SupportFramework.Common.Devices
{
    /// <summary>An update, message or logged action of a device.</summary>
    public class DeviceActionItem : DORDALIOIssues.ActionItemBase
    {
        public DeviceActionItem(RegistryKey key) : base(key)
        {
        }

        public bool IsActive { get { return Value("IsActive") != "0"; } }
    }
}
