/*
 * Reports the outcome of a token refresh: the token, a status, and a logout action that is null
 * when none is needed, such as after Ok or CouldNotRetrieveToken.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Security
{
    public class RefreshTokenResult
    {
        internal RefreshTokenResult(Token token, RefreshTokenResultStatus status, Func<Task> logOutAction)
        {
            Token = token;
            Status = status;
            LogOutAction = logOutAction;
        }

        public Token Token { get; private set; }

        public RefreshTokenResultStatus Status { get; private set; }

        public Func<Task> LogOutAction { get; private set; }
    }
}
