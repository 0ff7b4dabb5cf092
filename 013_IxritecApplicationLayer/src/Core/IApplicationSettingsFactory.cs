/*
 * Creates application settings stores, either ungrouped or for a named group.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public interface IApplicationSettingsFactory
    {
        IApplicationSettings Create();

        IApplicationSettings CreateWithGroup(string groupName);
    }
}
