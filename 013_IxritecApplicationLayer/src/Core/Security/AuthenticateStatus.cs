/*
 * Authentication outcomes; Ok is 0 and the default. The other members give the reason login did
 * not simply succeed, including attempt limits.
 */
namespace Ixritec.ApplicationLayer.Core.Security
{
    public enum AuthenticateStatus
    {
        Ok,
        EmptyLogin,
        NetworkUnavailable,
        NotSupportedConfiguration,
        WrongLoginOrPassword,
        NotActiveUser,
        LastAttemptLeft,
        AttemptsExceeded,
        NotActiveUserAccount,
        FederatedLoginNeeded
    }
}
