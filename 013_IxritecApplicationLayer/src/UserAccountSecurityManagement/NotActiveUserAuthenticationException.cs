/*
 * Thrown for a 403 that carries the not-active-user header; UserId is copied from a second
 * response header.
 */
using System;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class NotActiveUserAuthenticationException : Exception
    {
        public NotActiveUserAuthenticationException()
            :base()
        {
        }

        public string UserId { get; set; }
    }
}
