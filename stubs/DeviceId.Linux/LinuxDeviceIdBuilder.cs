// Stands in for the DeviceId.Linux package, which the package registry here does not serve: only the
// members HalService calls, built on the DeviceId package's own components.
using DeviceId.Components;

namespace DeviceId;

public static class LinuxDeviceIdBuilderExtensions
{
    /// <summary>
    /// Runs the configuration only on Linux; elsewhere the builder is returned unchanged.
    /// </summary>
    public static DeviceIdBuilder OnLinux(this DeviceIdBuilder builder, Action<LinuxDeviceIdBuilder> linuxBuilderConfiguration)
    {
        if (OperatingSystem.IsLinux())
        {
            linuxBuilderConfiguration(new LinuxDeviceIdBuilder(builder));
        }

        return builder;
    }
}

public class LinuxDeviceIdBuilder
{
    private readonly DeviceIdBuilder _baseBuilder;

    public LinuxDeviceIdBuilder(DeviceIdBuilder baseBuilder)
    {
        _baseBuilder = baseBuilder;
    }

    public LinuxDeviceIdBuilder AddMotherboardSerialNumber()
    {
        _baseBuilder.AddComponent("MotherboardSerialNumber", new FileContentsDeviceIdComponent("/sys/class/dmi/id/board_serial", false));
        return this;
    }

    public LinuxDeviceIdBuilder AddCpuInfo()
    {
        _baseBuilder.AddComponent("CPUInfo", new FileContentsDeviceIdComponent("/proc/cpuinfo", true));
        return this;
    }
}
