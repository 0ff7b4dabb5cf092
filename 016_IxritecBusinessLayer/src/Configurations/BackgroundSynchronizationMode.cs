/*
 * Background sync setting by network type, where Off and NoSynchronization are both aliases of
 * Disabled, value 0.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum BackgroundSynchronizationMode
    {
        Disabled = 0,
        AllByWifiOnly = 1,
        DataByAnyBlobsByWifi = 2,
        AllByAny = 3,
        Off = Disabled,
        NoSynchronization = Disabled,
    }
}
