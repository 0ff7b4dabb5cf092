/*
 * Internal result for a successful password change; it reports the Ok type with an empty message.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    internal class OkChangePasswordResult : ChangePasswordResult
    {
        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.Ok;
        }

        public override string GetMessage()
        {
            return string.Empty;
        }
    }
}
