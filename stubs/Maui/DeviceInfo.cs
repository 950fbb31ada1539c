// Stand-in for Microsoft.Maui.Devices.DeviceInfo from .NET MAUI Essentials: only the members
// CyvaTra calls. The platform is named after the operating system this program runs on.
namespace Microsoft.Maui.Devices;

public readonly record struct DevicePlatform(string Name)
{
    public static DevicePlatform Android { get; } = new("Android");

    public static DevicePlatform iOS { get; } = new("iOS");
}

public static class DeviceInfo
{
    public static DevicePlatform Platform { get; } = new(Environment.OSVersion.Platform.ToString());
}
