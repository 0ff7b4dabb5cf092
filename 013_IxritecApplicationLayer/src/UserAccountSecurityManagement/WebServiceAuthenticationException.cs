/*
 * Thrown for a 403 refusal; AttemptsLeft is null when no usable count came from the response.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class WebServiceAuthenticationException : Exception
    {
        internal WebServiceAuthenticationException(int? attemptsLeft)
        {
            AttemptsLeft = attemptsLeft;
        }

        public int? AttemptsLeft { get; }
    }
}
