/*
 * Declares a single parameterless method that returns a DeviceId value.
 */
namespace Services
{
    public interface IDeviceIdService
    {
        DeviceId GetDeviceId();
    }
}
