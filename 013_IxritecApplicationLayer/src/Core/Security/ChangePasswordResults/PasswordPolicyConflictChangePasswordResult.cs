namespace Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults
{
    /// <summary>
    /// Outcome when the new password breaks the server password policy. The message is the
    /// localized description of the broken requirements.
    /// </summary>
    internal class PasswordPolicyConflictChangePasswordResult : ChangePasswordResult
    {
        private readonly string _message;

        internal PasswordPolicyConflictChangePasswordResult(string message)
        {
            _message = message;
        }

        public override ChangePasswordResultType GetResultType()
        {
            return ChangePasswordResultType.PasswordPolicyConflict;
        }

        public override string GetMessage()
        {
            return _message;
        }
    }
}
