using System.Collections.Generic;
using System.IO;
using IniParser.Model;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    /// <summary>
    /// One settings file in ini form, read once and written on each change.
    /// </summary>
    public class IniParser
    {
        private static readonly Dictionary<string, IniParser> PARSERS = new Dictionary<string, IniParser>();
        private readonly string _path;
        private IniData _data;

        private IniParser(string path)
        {
            _path = path;
            Reset();
        }

        /// <summary>
        /// One parser per path, so every reader of a file sees the others' changes.
        /// </summary>
        public static IniParser ForFile(string path)
        {
            lock (PARSERS)
            {
                IniParser parser;
                if (!PARSERS.TryGetValue(path, out parser)) PARSERS[path] = parser = new IniParser(path);
                return parser;
            }
        }

        /// <summary>
        /// Reads the file again, dropping what was read before.
        /// </summary>
        public void Reset()
        {
            _data = File.Exists(_path) ? new global::IniParser.FileIniDataParser().ReadFile(_path) : new IniData();
        }

        public string GetStringSetting(string section, string key, string defaultValue)
        {
            string value = _data[section][key];
            return value ?? defaultValue;
        }

        public bool GetBoolSetting(string section, string key, bool defaultValue)
        {
            return GetBoolSetting(section, key, (bool?)defaultValue).Value;
        }

        public bool? GetBoolSetting(string section, string key, bool? defaultValue)
        {
            bool value;
            return bool.TryParse(GetStringSetting(section, key, null), out value) ? value : defaultValue;
        }

        public int GetIntSetting(string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetStringSetting(section, key, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Sets the value (null removes it) and writes the file.
        /// </summary>
        public void AddSetting(string section, string key, object value)
        {
            lock (this)
            {
                if (value == null) _data[section].RemoveKey(key);
                else _data[section][key] = value.ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new global::IniParser.FileIniDataParser().WriteFile(_path, _data);
            }
        }
    }
}
