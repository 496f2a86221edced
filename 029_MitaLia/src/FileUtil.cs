using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using IXVEVO.SupportFramework.Service.Utilities;

namespace MitaLia
{
    /// <summary>A device's saved updates: those of its last scan, the earlier states, and when it was checked.</summary>
    public class DeviceUpdates
    {
        public DateTime? LastCheck { get; set; }
        public List<Update> Updates { get; set; } = new List<Update>();
        public List<Update> History { get; set; } = new List<Update>();
    }

    /// <summary>
    /// Keeps each device's updates in a file named by its serial number (Updates folder under the
    /// common application data's IXVEVO\MitaLia), and the run's results for the program that
    /// started it (UpdateResult.json).
    /// </summary>
    public static class FileUtil
    {
        public static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVEVO", "MitaLia"); }
        }

        private static string DeviceFile(string serialNumber)
        {
            return Path.Combine(DataFolder, "Updates", serialNumber + ".json");
        }

        private static DeviceUpdates Load(string serialNumber)
        {
            string file = DeviceFile(serialNumber ?? string.Empty);
            return (File.Exists(file) ? SerializeUtils.Deserialize<DeviceUpdates>(File.ReadAllText(file)) : null) ?? new DeviceUpdates();
        }

        private static void Save(string serialNumber, DeviceUpdates device)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DeviceFile(serialNumber)));
            File.WriteAllText(DeviceFile(serialNumber), new JavaScriptSerializer().Serialize(device));
        }

        private static IEnumerable<string> AllDevices()
        {
            string folder = Path.Combine(DataFolder, "Updates");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(Path.GetFileNameWithoutExtension) : Enumerable.Empty<string>();
        }

        /// <summary>The devices' updates with their earlier states.</summary>
        public static List<Update> LoadFromFile(List<string> serialNumbers)
        {
            return serialNumbers.Select(Load).SelectMany(device => device.Updates.Concat(device.History)).ToList();
        }

        /// <summary>The updates of the devices' last scans.</summary>
        public static List<Update> LoadFromFileWithoutHistory(List<string> serialNumbers)
        {
            return serialNumbers.Select(Load).SelectMany(device => device.Updates).ToList();
        }

        /// <summary>The installed updates that wait for a restart, of one device or (an empty serial number) of all.</summary>
        public static List<Update> LoadPendingUpdates(string serialNumber)
        {
            IEnumerable<string> devices = string.IsNullOrEmpty(serialNumber) ? AllDevices() : new[] { serialNumber };
            return LoadFromFileWithoutHistory(devices.ToList()).FindAll(update => update.IsPending);
        }

        public static DateTime? GetLastCheck(string serialNumber)
        {
            return Load(serialNumber).LastCheck;
        }

        /// <summary>
        /// Saves a device's updates: a scan's list (replaceAll) replaces the device's list and
        /// sets its check time; otherwise each update replaces the one with its software id.
        /// With keepHistory the replaced states are kept as history.
        /// </summary>
        public static void SaveToFile(List<Update> updates, bool replaceAll, string serialNumber, bool keepHistory = true)
        {
            DeviceUpdates device = Load(serialNumber);
            List<Update> replaced;
            if (replaceAll)
            {
                replaced = device.Updates;
                device.Updates = new List<Update>(updates);
                device.LastCheck = DateTime.UtcNow;
            }
            else
            {
                replaced = device.Updates.FindAll(saved => updates.Exists(update => update.SoftwareID == saved.SoftwareID));
                device.Updates.RemoveAll(replaced.Contains);
                device.Updates.AddRange(updates);
            }
            if (keepHistory)
                device.History.AddRange(replaced);
            Save(serialNumber, device);
        }

        /// <summary>Each saved update's state, for the program that started this run.</summary>
        public static void SaveUpdateResult()
        {
            List<UpdateState> states = LoadFromFileWithoutHistory(AllDevices().ToList())
                .Select(update => new UpdateState { SPName = update.SPName, Mode = SharedCommon.ScanMode.ToString(), Result = update.Result, Result2 = update.CanBeDetected })
                .Distinct().ToList();
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "UpdateResult.json"), new JavaScriptSerializer().Serialize(states));
        }
    }
}
