using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.Commons.Objects;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    /// <summary>
    /// Runs the disk check tool (ETD_GetSMART.exe in the shared executable folder), which writes
    /// the SMART attributes of every disk to smart.csv in the shared data folder, one line each:
    /// disk index, serial number, drive type, attribute ID, raw value.
    /// </summary>
    public static class DiskCheckUtils
    {
        private const string EXECUTABLE = "ETD_GetSMART.exe";
        private const string SIGNER = "CN=Example Vendor Company, OU=Digital ID Class 3 - Microsoft Software Validation v2, O=Example Vendor Company, L=Example City, S=Example State, C=US";

        public static bool ExecutableIsSigned(string executableFolder)
        {
            return SecurityUtils.VerifyFileSignature(new FileInfo(Path.Combine(executableFolder, EXECUTABLE)), SIGNER);
        }

        public static HashSet<SmartDiskAttributes> GetData(string sharedFolder, string executableFolder)
        {
            Directory.CreateDirectory(sharedFolder);
            string output = Path.Combine(sharedFolder, "smart.csv");
            using (Process tool = Process.Start(new ProcessStartInfo(Path.Combine(executableFolder, EXECUTABLE), "\"" + output + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                tool.WaitForExit();
            var attributes = new HashSet<SmartDiskAttributes>();
            foreach (string line in File.ReadAllLines(output))
            {
                string[] fields = line.Split(',');
                if (fields.Length == 5)
                    attributes.Add(new SmartDiskAttributes { Index = int.Parse(fields[0]), DriveSerialNumber = fields[1], DriveType = fields[2], AttributeID = int.Parse(fields[3]), AttributeRawHi = long.Parse(fields[4]) });
            }
            return attributes;
        }

        /// <summary>
        /// The disks that the tool reports, by index.
        /// </summary>
        public static Dictionary<int, SmartDiskAttributes> LoadDiskAttributes(string sharedFolder, string executableFolder)
        {
            var disks = new Dictionary<int, SmartDiskAttributes>();
            foreach (SmartDiskAttributes attribute in GetData(sharedFolder, executableFolder))
                if (!disks.ContainsKey(attribute.Index))
                    disks.Add(attribute.Index, attribute);
            return disks;
        }
    }
}
