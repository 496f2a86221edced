/*
 * Data contract for one container in a JSON account listing, holding its name, object count and
 * total byte size.
 */
using System.Runtime.Serialization;

namespace IXVEVO.Talsatro.TransferInterface.HPCloud.HPCloudObjects
{
  [DataContract(Name = "directory")]
  class DirectoryListing
  {
    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "count")]
    public long Count { get; set; }

    [DataMember(Name = "bytes")]
    public long Bytes { get; set; }
  }
}
