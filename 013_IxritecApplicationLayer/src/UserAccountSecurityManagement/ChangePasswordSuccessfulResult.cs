/*
 * Outcome of an accepted password change: Success is always true, and NewToken holds the token
 * that ChangePassword parsed from the response body.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class ChangePasswordSuccessfulResult : ChangePasswordResult
    {
        internal ChangePasswordSuccessfulResult(Token newToken)
        {
            NewToken = newToken;
        }

        internal override bool Success
        {
            get
            {
                return true;
            }
        }

        internal Token NewToken { get; private set; }
    }
}
