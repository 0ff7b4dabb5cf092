/*
 * Thrown when the service answers with status 410 to a token request or a password change.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    public class TokenInvalidChangedPasswordException : Exception
    {
        public TokenInvalidChangedPasswordException()
            :base()
        {
        }
    }
}
