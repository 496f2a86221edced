using System.Runtime.Serialization;

namespace IXVEVO.SUDFClient.Model
{
    /// <summary>A fault that the update service reports for a field of the request.</summary>
    [DataContract]
    public class FaultResponse
    {
        [DataMember(Name = "ReturnCode")]
        public string ReturnCode { get; set; }

        [DataMember(Name = "FieldName")]
        public string FieldName { get; set; }

        public override string ToString()
        {
            return ReturnCode + " " + FieldName;
        }
    }
}
