/*
 * Internal result signalling that one password-change attempt remains; it reports LastAttemptLeft
 * and an empty message, with no attempt count.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    internal class LastAttemptLeftChangePasswordResult : ChangePasswordResult
    {
        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.LastAttemptLeft;
        }
        public override string GetMessage()
        {
            return string.Empty;
        }
    }
}
