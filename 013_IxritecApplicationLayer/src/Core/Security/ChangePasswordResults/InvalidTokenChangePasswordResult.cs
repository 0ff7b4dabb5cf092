/*
 * Internal result for a password change with an invalid token; it reports the InvalidToken type
 * and an empty message.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    internal class InvalidTokenChangePasswordResult : ChangePasswordResult
    {
        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.InvalidToken;
        }

        public override string GetMessage()
        {
            return string.Empty;
        }
    }
}
