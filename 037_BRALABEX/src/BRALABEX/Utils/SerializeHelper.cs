using System.Web.Script.Serialization;

namespace BRALABEX.Utils
{
    public static class SerializeHelper
    {
        /// <summary>The web service's JSON answer as T.</summary>
        public static T GetResponse<T>(string response)
        {
            return new JavaScriptSerializer().Deserialize<T>(response);
        }
    }
}
