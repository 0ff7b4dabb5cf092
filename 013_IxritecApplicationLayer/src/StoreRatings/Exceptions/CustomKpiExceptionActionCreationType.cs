/*
 * How a custom KPI exception action is created: manually or automatically.
 */
namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public enum CustomKpiExceptionActionCreationType
    {
        Manual,
        Automatic
    }
}
