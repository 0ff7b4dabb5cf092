/*
 * Thrown by AuthenticateAsync when the service answers with status 405.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    public class NotSupportedConfigurationAuthenticationException : Exception
    {
        public NotSupportedConfigurationAuthenticationException()
            : base()
        {
        }
    }
}
