using System;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Wraps JavaScriptSerializer and rewrites its date output into a form JavaScript can parse.
    /// </summary>
    public class JsonConverter
    {
        /// <summary>
        /// Converts the output param into a proper JSON string.
        /// </summary>
        /// <param name="output"></param>
        /// <returns>string</returns>
        public static string SerializeObject(object output)
        {
            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(output);
            json = ConvertDate(json);
            return json;
        }

        /// <summary>
        /// Takes the input JSON string and finds a \/Date()\/ format. If a value with that format is found, then the value
        /// is replaced with the current datetime as the JavaScript will not be able to read this .NET datetime format.
        /// </summary>
        /// <param name="json"></param>
        /// <returns>string</returns>
        private static string ConvertDate(string json)
        {
            // Matches the serializer's escaped "\/Date(ticks)\/" token, where ticks may be
            // negative. Every match is replaced with the same current UTC time in ISO 8601 ("O")
            // format. The original date values are lost.
            var rx = new Regex("\\\\\\/Date\\([-]?[0-9]+\\)\\\\\\/");

            var now = string.Format(@"{0:O}", DateTime.UtcNow);
            json = rx.Replace(json, now);
            return json;
        }
    }
}
