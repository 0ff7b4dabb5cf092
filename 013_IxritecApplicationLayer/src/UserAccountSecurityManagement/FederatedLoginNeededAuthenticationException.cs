/*
 * Thrown by AuthenticateAsync when a 403 response flags that federated login is needed.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class FederatedLoginNeededAuthenticationException : Exception
    {
        public FederatedLoginNeededAuthenticationException()
            : base()
        {
        }
    }
}
