/*
 * Whether a filter is a default one or a custom one.
 */
namespace Ixritec.ApplicationLayer.Core.Filters
{
    public enum AvailableFilterType
    {
        Default,
        Custom
    }

}
