/*
 * Builds a device identifier by collecting hardware details into one string and returning its
 * SHA-256 hash, which is always 32 bytes. On Windows the string comes from WMI baseboard and
 * processor properties; any other platform uses the DeviceId library's motherboard serial and CPU
 * info.
 */
using System.Security.Cryptography;
using System.Text;
using DeviceId;
using System.Management;

namespace App.Services.Ofd;

public class HalService
{
    public byte[] GetDeviceId()
    {
        var deviceId = (Environment.OSVersion.Platform == PlatformID.Win32NT) ? GetWindowsDeviceId() : GetLinuxDeviceId();
        return SHA256.HashData(Encoding.UTF8.GetBytes(deviceId));
    }
    private string GetLinuxDeviceId()
    {
        string deviceId = new DeviceIdBuilder()
            .OnLinux(linux => linux
            .AddMotherboardSerialNumber()
            .AddCpuInfo()
            ).ToString();
        
        return deviceId;
    }
    public string GetWindowsDeviceId()
    {
        using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
        StringBuilder baseStr = new();
        using var boards = searcher.Get();
        // Properties are appended in a fixed order with no separators, and missing values add
        // nothing. Reordering them, or having more boards or processors, changes the hash and so
        // the identifier the server receives.
        foreach (ManagementObject obj in boards)
        {
            baseStr.Append(obj["Manufacturer"]);
            baseStr.Append(obj["Product"]);
            baseStr.Append(obj["Version"]);
            baseStr.Append(obj["SerialNumber"]);
            obj.Dispose();
        }

        using var processorSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
        using var processors = processorSearcher.Get();
        foreach (ManagementObject obj in processors)
        {
            baseStr.Append(obj["Manufacturer"]);
            baseStr.Append(obj["NumberOfCores"]);
            baseStr.Append(obj["NumberOfLogicalProcessors"]);
            baseStr.Append(obj["MaxClockSpeed"]);
            baseStr.Append(obj["ProcessorId"]);
            baseStr.Append(obj["SocketDesignation"]);
            obj.Dispose();
        }

        return baseStr.ToString();
    }
}
