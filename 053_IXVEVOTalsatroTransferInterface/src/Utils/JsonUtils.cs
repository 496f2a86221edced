using Newtonsoft.Json;

namespace IXVEVO.Talsatro.TransferInterface.Utils
{
    public static class JsonUtils
    {
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
