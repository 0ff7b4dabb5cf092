namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    /// <summary>
    /// Marks that the new password is long enough.
    /// </summary>
    internal class PasswordLengthCompliantInfo : PasswordLengthInfo
    {
        internal override bool IsCompliant
        {
            get
            {
                return true;
            }
        }
    }
}
