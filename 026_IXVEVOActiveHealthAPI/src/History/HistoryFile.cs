/*
 * The stored history of one agent's data classes, or of the Unit: one JSON object per line in
 * HistoryFolder\<name>.json. An append that would take the file past its maximum size first moves
 * it to <name>.old.json, replacing the earlier one, and starts a new file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Properties;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.API.History
{
    public class HistoryFile
    {
        private readonly string _path;
        private readonly Type _type;
        private readonly int _maxSize;

        public List<object> DeserealizedList { get; private set; } = new List<object>();

        private HistoryFile(string name, Type type, int maxSize)
        {
            _path = Path.Combine(ActiveHealthConstants.HistoryFolder, name + ".json");
            _type = type;
            _maxSize = maxSize;
        }

        public static HistoryFile FileForAgent(Agent agent, int maxSize)
        {
            return FileForNameAndType(agent.Name, agent.DataClassType, maxSize);
        }

        public static HistoryFile FileForNameAndType(string name, Type type, int maxSize)
        {
            return new HistoryFile(name, type, maxSize);
        }

        private string OldPath => Path.ChangeExtension(_path, ".old.json");

        /// <summary>
        /// Reads the history, oldest first; withOlder also reads the file moved aside last.
        /// </summary>
        public void LoadFromFile(bool withOlder)
        {
            DeserealizedList = new List<object>();
            foreach (string path in withOlder ? new[] { OldPath, _path } : new[] { _path })
            {
                if (!File.Exists(path))
                    continue;
                foreach (string line in File.ReadAllLines(path))
                    if (line.Length > 0)
                        DeserealizedList.Add(JsonConvert.DeserializeObject(line, _type));
            }
        }

        public void AppendToFile(IEnumerable items)
        {
            var lines = new List<string>();
            long size = 0;
            foreach (object item in items)
            {
                string line = JsonConvert.SerializeObject(item, Formatting.None);
                lines.Add(line);
                size += line.Length + Environment.NewLine.Length;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            if (File.Exists(_path) && new FileInfo(_path).Length + size > _maxSize)
            {
                File.Delete(OldPath);
                File.Move(_path, OldPath);
            }
            File.AppendAllLines(_path, lines);
        }
    }
}
