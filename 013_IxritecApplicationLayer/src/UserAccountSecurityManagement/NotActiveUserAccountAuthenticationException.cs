/*
 * Thrown by AuthenticateAsync when a 403 response flags the user account as not active.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    public class NotActiveUserAccountAuthenticationException : Exception
    {
        public NotActiveUserAccountAuthenticationException()
            :base()
        {
        }
    }
}
