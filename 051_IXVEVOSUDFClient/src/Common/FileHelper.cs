using System;
using System.IO;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Service.Utilities;

namespace IXVEVO.SUDFClient.Common
{
    public enum FileLoadResult
    {
        Successful,
        NotExist,
        LoadFailed
    }

    internal static class FileHelper
    {
        /// <summary>The JSON file's object; null when it is missing (NotExist) or does not parse (LoadFailed).</summary>
        public static T LoadJsonFile<T>(string path, out FileLoadResult result) where T : class
        {
            if (!File.Exists(path))
            {
                result = FileLoadResult.NotExist;
                return null;
            }
            T value = SerializeUtils.Deserialize<T>(File.ReadAllText(path));
            result = value == null ? FileLoadResult.LoadFailed : FileLoadResult.Successful;
            return value;
        }

        /// <summary>Writes the text to the file in the folder (made when missing); false when that fails.</summary>
        public static bool SaveFile(string text, string directory, string fileName)
        {
            try
            {
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, fileName), text);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("SaveFile failed: " + ex.Message, DebugLog.IndentType.None);
                return false;
            }
        }
    }
}
