/*
 * Outcomes of a token refresh; Ok is 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Core.Security
{
    public enum RefreshTokenResultStatus
    {
        Ok,
        CouldNotRetrieveToken,
        InvalidatedUserSession,
        NotActiveUser
    }
}
