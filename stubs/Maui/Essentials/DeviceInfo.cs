// Stand-in for MAUI Essentials: DeviceInfo, DevicePlatform and Battery (Microsoft.Maui.Devices), with the
// headless device's fixed values.
namespace Microsoft.Maui.Devices;

public readonly struct DevicePlatform(string name)
{
    public override string ToString() => name;
}

public interface IDeviceInfo
{
    string Manufacturer { get; }
    string Model { get; }
    DevicePlatform Platform { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new HeadlessDevice();

    private sealed class HeadlessDevice : IDeviceInfo
    {
        public string Manufacturer => "SalesPortal";
        public string Model => "Headless device";
        public DevicePlatform Platform { get; } = new("Headless");
    }
}

public interface IBattery
{
    /// <summary>0 to 1.</summary>
    double ChargeLevel { get; }
}

public static class Battery
{
    public static IBattery Default { get; } = new MainsPower();

    /// <summary>The headless device runs on mains power: always full.</summary>
    private sealed class MainsPower : IBattery
    {
        public double ChargeLevel => 1.0;
    }
}
