/*
 * Base of the password-change outcomes: each subclass supplies its result type and its message
 * text.
 */
using Ixritec.ApplicationLayer.Core.Security.Strings;

namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    public abstract class ChangePasswordResult
    {
        public abstract ChangePasswordResultType GetResultType();
        public abstract string GetMessage();
    }
}
