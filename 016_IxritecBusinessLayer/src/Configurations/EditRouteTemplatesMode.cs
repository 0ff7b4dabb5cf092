/*
 * Who may edit route templates, where Restricted is an alias of OnlyCreator.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum EditRouteTemplatesMode
    {
        All = 0,
        OnlyCreator = 1,
        Restricted = OnlyCreator,
        AllSchedulesOnUndelivered = 2,
    }
}
