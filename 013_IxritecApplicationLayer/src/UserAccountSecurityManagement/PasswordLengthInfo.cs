/*
 * Base for the length check result; IsCompliant picks the subtype.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal abstract class PasswordLengthInfo
    {
        internal abstract bool IsCompliant { get; }
    }
}
