/*
 * Represents the attempts-exceeded authentication result. It fixes the status to AttemptsExceeded,
 * sets no log-out action, and keeps the minutes-until-reset value it was constructed with.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Core.Security
{
    public class AttemptsExceededAuthenticateResult : AuthenticateResult
    {
        internal AttemptsExceededAuthenticateResult(int timeTillResetInMinutes) 
            : base(AuthenticateStatus.AttemptsExceeded, null)
        {
            TimeTillResetInMinutes = timeTillResetInMinutes;
        }
 
        public int TimeTillResetInMinutes { get; }
    }
}
