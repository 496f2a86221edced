/*
 * Data contract for one object in a JSON container listing, mapping the service's name, hash,
 * bytes and last_modified fields to properties.
 */
using System.Runtime.Serialization;

namespace IXVEVO.Talsatro.TransferInterface.HPCloud.HPCloudObjects
{
  [DataContract(Name = "fileentry")]
  class DirectoryEntry
  {
    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "hash")]
    public string Hash { get; set; }

    [DataMember(Name = "bytes")]
    public long Bytes { get; set; }

    [DataMember(Name = "last_modified")]
    public string LastModified { get; set; }
  }
}
