/*
 * Allow is 0, so a default, unset value of this type means Allow.
 */
namespace Ixritec.BusinessLayer.Users
{
    public enum ModulePermissionAccessLevel
    {
        Allow,
        Deny      
    }
}
