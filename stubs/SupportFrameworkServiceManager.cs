// Stand-in for the support framework's service (IXVEVO.SupportFramework.ServiceManager.dll), the host
// program whose action items the other programs count. It keeps no state of its own: each list is a
// key under HKLM\Software\IXVEVO\HPActiveSupport\ServiceManager (Issues, DeletedMessages,
// PostponedMessages, AppliedMessages, DeviceUpdates, DeviceMessages, DeviceLoggedActions), one
// subkey an item, in the subkeys' order. Only the members that callers invoke.
using System.Collections;
using System.Collections.Generic;
using IXVEVO.SupportFramework.Common.Devices;
using IXVEVO.SupportFramework.Common.DORDALIOIssues;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        private const string Root = @"Software\IXVEVO\HPActiveSupport\ServiceManager\";

        public static ServiceInterface Instance { get { return new ServiceInterface(); } }

        private static IList Items(string list, bool device)
        {
            var items = new List<object>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root + list))
            {
                if (key == null) return items;
                var names = key.GetSubKeyNames();
                System.Array.Sort(names, System.StringComparer.Ordinal);
                foreach (string name in names)
                {
                    using (RegistryKey item = key.OpenSubKey(name))
                        items.Add(device ? new DeviceActionItem(item) : new ActionItemBase(item));
                }
            }
            return items;
        }

        public IList GetAllIssues(object filter) { return Items("Issues", false); }
        public IList GetDeletedMessages() { return Items("DeletedMessages", false); }
        public IList GetPostponedMessages() { return Items("PostponedMessages", false); }
        public IList GetAppliedMessages() { return Items("AppliedMessages", false); }
        public IList GetDevicesUpdateListLocally() { return Items("DeviceUpdates", true); }
        public IList GetDevicesMessageListLocally() { return Items("DeviceMessages", true); }
        public IList GetDevicesLoggedActionList() { return Items("DeviceLoggedActions", true); }
        public IList GetDevicesUpdateLocally() { return GetDevicesUpdateListLocally(); }
        public IList GetDevicesMessageLocally() { return GetDevicesMessageListLocally(); }
        public IList GetDevicesLoggedActions() { return GetDevicesLoggedActionList(); }

        public void Close()
        {
        }
    }
}
