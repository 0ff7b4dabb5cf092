/*
 * Tells the client where to load a photo from and whether that URL is local. It also lists the
 * cookies that must be set first. BaseUrlMacro is a const, not a data member, so it is never
 * serialized.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class PhotoUrlInfoResponse
    {
        public const string BaseUrlMacro = "%%baseUrl%%";

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public bool IsLocalUrl { get; set; }

        [DataMember]
        public CookieInfo[] RequiredCookies { get; set; }
    }
}
