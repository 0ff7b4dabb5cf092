/*
 * Serializable response that wraps a sequence of BlobMetadata entries under the shared contract
 * namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.StorageManager.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class BlobMetadataResponse
    {
        [DataMember]
        public IEnumerable<BlobMetadata> Metadatas { get; set; }
    }
}
