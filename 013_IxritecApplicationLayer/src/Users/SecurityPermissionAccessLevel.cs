/*
 * Access levels for a security permission: allow, deny, or allow with approval.
 */
namespace Ixritec.ApplicationLayer.Users
{
    public enum SecurityPermissionAccessLevel
    {
        Allow,
        Deny,
        AllowWithApproval
    }
}
