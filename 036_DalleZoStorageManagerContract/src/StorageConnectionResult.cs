/*
 * Serializable connection descriptor. It carries a URL template that the link creators fill in, an
 * optional expiry, the storage kind, an optional Azure service kind and headers to send with
 * uploads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.StorageManager.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class StorageConnectionResult
    {
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public DateTimeOffset? Expiration { get; set; }

        [DataMember]
        public StorageType Type { get; set; }

        [DataMember]
        public AzureStorageServiceType? AzureServiceType { get; set; }

        [DataMember]
        public List<RequestHeader> UploadRequestHeaders { get; set; }
    }
}
