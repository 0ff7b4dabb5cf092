/*
 * Holds an authentication outcome: a status plus an optional asynchronous log-out action. Both are
 * set once by the internal constructor and are read-only from outside.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Security
{
    public class AuthenticateResult
    {
        internal AuthenticateResult(AuthenticateStatus status, System.Func<Task> logOutAction = null)
        {
            Status = status;
            LogOutAction = logOutAction;
        }

        public AuthenticateStatus Status { get; private set; }

        public System.Func<Task> LogOutAction { get; private set; }
    }
}
