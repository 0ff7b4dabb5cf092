/*
 * Color choices for an activity step's valid-date display.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStepValidDateColorPalette
    {
        Orange,
        Gray,
    }
}
