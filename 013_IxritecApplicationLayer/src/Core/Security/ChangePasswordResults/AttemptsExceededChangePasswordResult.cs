/*
 * Result for a password change refused after too many attempts. Besides the AttemptsExceeded type,
 * it carries how many minutes remain until the reset, and its message is an empty string.
 */
namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    public class AttemptsExceededChangePasswordResult : ChangePasswordResult
    {        
        internal AttemptsExceededChangePasswordResult(int timeTillResetInMinutes)
        {
            TimeTillResetInMinutes = timeTillResetInMinutes;
        }

        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.AttemptsExceeded;
        }

        public override string GetMessage()
        {
            return string.Empty;
        }

        public int TimeTillResetInMinutes { get; }
    }
}
