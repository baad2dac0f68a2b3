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
        var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
        StringBuilder baseStr = new();
        foreach (ManagementObject obj in searcher.Get())
        {
            baseStr.Append(obj["Manufacturer"]);
            baseStr.Append(obj["Product"]);
            baseStr.Append(obj["Version"]);
            baseStr.Append(obj["SerialNumber"]);
        }

        searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
        foreach (ManagementObject obj in searcher.Get())
        {
            baseStr.Append(obj["Manufacturer"]);
            baseStr.Append(obj["NumberOfCores"]);
            baseStr.Append(obj["NumberOfLogicalProcessors"]);
            baseStr.Append(obj["MaxClockSpeed"]);
            baseStr.Append(obj["ProcessorId"]);
            baseStr.Append(obj["SocketDesignation"]);
        }

        return baseStr.ToString();
    }
}
