/*
 * Exposes the current user's session id as a UserSessionId value.
 */
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication
{
    public interface IUserCredentials
    {
        UserSessionId SessionId { get; }
    }
}
