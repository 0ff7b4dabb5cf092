/*
 * Common base for password change outcomes; Success tells the two subtypes apart.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal abstract class ChangePasswordResult
    {
        internal abstract bool Success { get; }
    }
}
