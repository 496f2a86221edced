using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using System;
using System.Web.Script.Serialization;

namespace IXVEVO.SupportFramework.Service.Utilities
{
    /// <summary>
    /// Wrapper around JavaScriptSerializer that logs failures and never throws.
    /// </summary>
    public static class SerializeUtils
    {
        /// <summary>
        /// Returns an empty string for null input or when serialization fails, so callers cannot
        /// tell the two apart.
        /// </summary>
        public static string Serialize<T>(T t)
        {
            try
            {
                if (t == null)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Input object is null in Serialize", DebugLog.IndentType.None);
                    return string.Empty;
                }

                var jsonSerializer = new JavaScriptSerializer();

                return jsonSerializer.Serialize(t);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in Serialize: " + ex.Message, DebugLog.IndentType.None);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null for empty input or malformed JSON alike.
        /// </summary>
        public static T Deserialize<T>(string input) where T : class
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Input string is empty in Deserialize", DebugLog.IndentType.None);
                    return default(T);
                }

                var jsonSerializer = new JavaScriptSerializer();

                return jsonSerializer.Deserialize<T>(input);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in Deserialize: " + ex.Message, DebugLog.IndentType.None);
            }
            return default(T);
        }
    }
}
