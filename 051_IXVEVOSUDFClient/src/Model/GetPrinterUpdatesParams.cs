using System.Runtime.Serialization;

namespace IXVEVO.SUDFClient.Model
{
    [DataContract]
    public class GetPrinterUpdatesParams
    {
        [DataMember(Name = "productNumber")]
        public string productNumber { get; set; }
        [DataMember(Name = "modelName")]
        public string ModelName { get; set; }

        [DataMember(Name = "UseCase")]
        public string UseCase { get; set; }
        /// <summary>
        /// Language Code.
        /// </summary>
        [DataMember(Name = "Lc")]
        public string LC { get; set; }

        /// <summary>
        /// Country Code.
        /// </summary>
        [DataMember(Name = "Cc")]
        public string CC { get; set; }

        /// <summary>
        /// Unique productNumber, not exposed to IXVEVO.SUDFClient.
        /// </summary>
        [DataMember(Name = "Pid")]
        public string PID { get; set; }

        // <summary>
        /// OS ID.
        /// </summary>
        [DataMember(Name = "OS")]
        public string OS { get; set; }

        // <summary>
        /// OS Code.
        /// </summary>
        [DataMember(Name = "OSCode")]
        public string OSCode { get; set; }

        // <summary>
        /// If false, the Updates with locale and language fields are returned when locale mathch fail. 
        /// Else, the Updates with empty locale and language fields are returned when locale math fail.
        /// </summary>
        [DataMember(Name = "ignoreLocale")]
        public bool ignoreLocale { get; set; }

        /// <summary>
        /// Get identification of specific printer params for caching requests and responses.
        /// </summary>
        /// <returns>Identification of specific printer params.</returns>
        public string GetKey()
        {
            // The format writes ignoreLocale as "True" or "False", and null fields as empty text.
            // The result is hashed into the cache file name, so changing this format orphans
            // existing cache files.
            string key = string.Format(".{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}.{8}", productNumber, ModelName, LC, CC, PID, UseCase, OS, OSCode, ignoreLocale);
            return key;
        }

    }


}
