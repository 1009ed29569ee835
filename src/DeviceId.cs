/*
 * Immutable pair of software and hardware identifiers, both set once in the constructor.
 */
namespace Services;

public class DeviceId
{
    public readonly string SoftwareId;
    public readonly string HardwareId;

    public DeviceId(string softwareId, string hardwareId)
    {
        SoftwareId = softwareId;
        HardwareId = hardwareId;
    }
}
