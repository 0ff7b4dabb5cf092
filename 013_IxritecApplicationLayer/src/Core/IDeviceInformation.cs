/*
 * Exposes the device's serial number, type and operating system as strings.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public interface IDeviceInformation
    {
        string DeviceSerialNumber { get; }

        string DeviceType { get; }

        string DeviceOperationSystem { get; }
    }
}
