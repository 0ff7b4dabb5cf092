/*
 * Internal result for a password change rejected for a wrong old password; it reports
 * WrongOldPassword with an empty message.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    internal class WrongOldPasswordChangePasswordResult : ChangePasswordResult
    {
        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.WrongOldPassword;
        }

        public override string GetMessage()
        {
            return string.Empty;
        }
    }
}
