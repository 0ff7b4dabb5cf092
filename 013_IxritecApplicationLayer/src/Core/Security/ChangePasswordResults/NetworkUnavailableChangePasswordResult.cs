/*
 * Public result for a network failure. Unlike its sibling results, GetMessage returns null instead
 * of an empty string, so code that reads the message must handle null.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    public class NetworkUnavailableChangePasswordResult : ChangePasswordResult
    {
        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.NetworkUnavialable;
        }
        public override string GetMessage()
        {
            return null;
        }
    }
}
