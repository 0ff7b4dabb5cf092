namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    /// <summary>
    /// Holds the minimum password length, as reported by the server.
    /// </summary>
    internal class PasswordLengthNotCompliantInfo : PasswordLengthInfo
    {
        internal override bool IsCompliant
        {
            get
            {
                return false;
            }
        }

        internal PasswordLengthNotCompliantInfo(int minLength)
        {
            MinLength = minLength;
        }

        internal int MinLength { get; private set; }
    }
}
