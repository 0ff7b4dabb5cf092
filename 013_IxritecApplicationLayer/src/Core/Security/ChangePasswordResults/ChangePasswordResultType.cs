/*
 * Outcomes of a password change, with Ok as value 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    public enum ChangePasswordResultType
    {
        Ok,
        PasswordPolicyConflict,
        WrongOldPassword,
        NetworkUnavialable,
        InvalidToken,
        LastAttemptLeft,
        AttemptsExceeded
    }
}
