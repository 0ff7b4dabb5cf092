/*
 * Serializable name/value pair for one HTTP request header, declaring no explicit contract
 * namespace.
 */
using System.Runtime.Serialization;

namespace DalleZo.StorageManager.Contract
{
    [DataContract]
    public class RequestHeader
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
