/*
 * Thrown when the service answers with status 429; AccountLockedTimeInMinutes is the lock time
 * from the response, rounded up from seconds.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class WebServiceAuthenticationExceededException : Exception
    {
        internal WebServiceAuthenticationExceededException(int accountLockedTimeInMinutes)
        {
            AccountLockedTimeInMinutes = accountLockedTimeInMinutes;
        }

        public int AccountLockedTimeInMinutes { get; }
    }
}
