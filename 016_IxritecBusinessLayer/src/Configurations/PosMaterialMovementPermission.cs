/*
 * Permission level for POS material movements; the zero default is Movement.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum PosMaterialMovementPermission
    {
        Movement = 0,
        MovementRequest = 1,
        Disabled = 2,
    }
}
