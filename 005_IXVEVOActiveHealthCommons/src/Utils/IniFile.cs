/*
 * Reads and writes typed values in one INI file through the Win32 private-profile functions. Each
 * public read goes through IniReadValue, which passes an empty-string default, so a missing key
 * and an empty value look the same and each Read method returns its defaultValue for both. Writes
 * store booleans as "true"/"false" and integers via ToString, the forms ReadBool and ReadInt parse
 * back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class IniFile
    {
        /// <summary>
        /// Set once in the constructor and passed to every profile call, so one instance always
        /// targets the same file.
        /// </summary>
        private string _path;

        public IniFile(string INIPath)
        {
            _path = INIPath;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        private void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this._path);
        }

        private string IniReadValue(string Section, string Key)
        {
            // The 255-character buffer and the matching size cap what a read can return, so longer
            // entries come back truncated.
            StringBuilder temp = new StringBuilder(255);
            IntPtr i = new IntPtr(255);
            GetPrivateProfileString(Section, Key, "", temp, i.ToInt32(), this._path);
            return temp.ToString();
        }

        public string ReadString(string section, string key, string defaultValue = null)
        {
            string read = IniReadValue(section, key);
            if (read == "")
                return defaultValue;
            return read;
        }
        public void WriteString(string section, string key, string value)
        {
            IniWriteValue(section, key, value);
        }

        public bool ReadBool(string section, string key, bool defaultValue = false)
        {
            string read = IniReadValue(section, key);
            if (read == "")
                return defaultValue;
            // Only a case-insensitive "true" gives true: "TRUE" reads as true, while "yes" or "1"
            // read as false.
            return "true".Equals(read.ToLower());
        }
        public void WriteBool(string section, string key, bool value)
        {
            IniWriteValue(section, key, value ? "true" : "false");
        }

        /// <summary>
        /// The int.MinValue default lets callers tell an absent or unparsable entry apart from real
        /// values.
        /// </summary>
        public int ReadInt(string section, string key, int defaultValue = int.MinValue)
        {
            try
            {
                string read = IniReadValue(section, key);
                if (read == "")
                    return defaultValue;
                // Convert.ToInt32 throws on non-numeric or out-of-range text, such as "abc" or
                // "3000000000", which the catch turns into defaultValue.
                return Convert.ToInt32(read);
            }
            catch (Exception)
            {
                // A parse failure returns defaultValue, so a malformed entry reads like a
                // missing or empty one.
                return defaultValue;
            }
        }

        public void WriteInt(string section, string key, int value)
        {
            IniWriteValue(section, key, value.ToString());
        }
    }
}
