using System;
using System.Collections.Generic;
using System.IO;

namespace IXVEVO.Talsatro.TransferInterface.CpsConfig
{
    /// <summary>
    /// The configuration that the configuration peer engine gives the application, as kept in the
    /// CPS base folder: one "name=value" line per property, in "{CpsApplicationName}.cps".
    /// </summary>
    public class CpsConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string FilePath { get; private set; }

        public CpsConfigFile(ICpsProperties props, bool load = true)
        {
            FilePath = Path.Combine(props.CpsBaseFolder, props.CpsApplicationName + ".cps");
            if (load && File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int split = line.IndexOf('=');
                    if (split > 0) _values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }

        public string ReadStringProperty(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public int? ReadIntProperty(string name)
        {
            int value;
            return int.TryParse(ReadStringProperty(name), out value) ? value : (int?)null;
        }

        public bool? ReadBoolProperty(string name)
        {
            bool value;
            return bool.TryParse(ReadStringProperty(name), out value) ? value : (bool?)null;
        }
    }
}
