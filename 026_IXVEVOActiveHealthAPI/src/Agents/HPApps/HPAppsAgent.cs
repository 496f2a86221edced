using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using Microsoft.Win32;

namespace IXVEVO.ActiveHealth.API.Agents.HPApps
{
    /// <summary>
    /// The core agent that reports the maker's applications installed on this machine, from the
    /// Uninstall store of the registry (both views), each one again only when it is new or its
    /// version changed.
    /// </summary>
    public class HPAppsAgent : Agent
    {
        private const string UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UNINSTALL_32BITS = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private static readonly string[] PUBLISHERS = { "IXVEVO", "Hewlett-Calmelix", "Velvito-Calmelix" };

        public override string Name => "HPApps";
        public override Type DataClassType => typeof(HPAppsDataClass);
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.HPAppsGeneric;

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            DataClassUtils.RetrieveOldSaveNewAndReturnSubtraction(agentStateFile, GetInstalledApps())
                .ForEach(app => dataClassColector.Collect(this, app));
        }

        protected virtual List<HPAppsDataClass> GetInstalledApps()
        {
            var apps = new List<HPAppsDataClass>();
            foreach (string store in new[] { UNINSTALL, UNINSTALL_32BITS })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(store))
                {
                    if (key == null) continue;
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey app = key.OpenSubKey(name))
                        {
                            string publisher = app?.GetValue("Publisher")?.ToString();
                            string displayName = app?.GetValue("DisplayName")?.ToString();
                            if (displayName != null && publisher != null && PUBLISHERS.Any(maker => publisher.StartsWith(maker, StringComparison.OrdinalIgnoreCase)))
                                apps.Add(new HPAppsDataClass { Name = displayName, Version = app.GetValue("DisplayVersion")?.ToString(), Publisher = publisher, DateTime = DateTime.Now });
                        }
                    }
                }
            }
            return apps;
        }
    }
}
