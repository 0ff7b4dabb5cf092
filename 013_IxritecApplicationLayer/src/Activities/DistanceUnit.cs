/*
 * Unit for distances: kilometres or miles.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum DistanceUnit
    {
        Kilometre,
        Mile,
    }
}
