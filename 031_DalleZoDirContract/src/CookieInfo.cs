using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    /// <summary>
    ///     This data contract is the equivalent of the client-side's HttpCookie Standard Library
    ///     class.
    ///
    ///     PhotoUrlInfoResponse uses this contract to convey the necessary HTTP cookies which must
    ///     be set by the client-side before the photo can be loaded.
    /// </summary>
    [DataContract(Namespace = Definitions.Namespace)]
    public class CookieInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool HttpOnly { get; set; }

        [DataMember]
        public bool Secure { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
