/*
 * Mutable holder for a stitched photo URI request: its result status, the URL, whether that URL is
 * local, the needed cookies, a client certificate and server credentials.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class StitchedPhotoRequestDetails
    {
        public StitchedPhotoUriRequestResult Result { get; set; }

        public string Url { get; set; }

        public bool IsLocalUrl { get; set; }

        public List<CookieInfo> RequiredCookies { get; set; }

        public ClientCertificate Certificate { get; set; }

        public ServerCredential Credentials { get; set; }
    }
}
