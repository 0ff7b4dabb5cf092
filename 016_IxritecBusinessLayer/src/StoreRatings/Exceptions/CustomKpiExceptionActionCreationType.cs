/*
 * A custom Kpi exception action is created manually (0) or automatically (1).
 */
namespace Ixritec.BusinessLayer.StoreRatings.Exceptions
{
    public enum CustomKpiExceptionActionCreationType
    {
        Manual,
        Automatic
    }
}
