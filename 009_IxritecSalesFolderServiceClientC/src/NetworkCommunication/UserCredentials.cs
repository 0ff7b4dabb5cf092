/*
 * Carries the user session id that is sent as a request header and used to request storage links.
 */
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication
{
    public class UserCredentials: IUserCredentials
    {
        public UserSessionId SessionId { get; }

        public UserCredentials(UserSessionId sessionId)
        {
            SessionId = sessionId;
        }
    }
}
