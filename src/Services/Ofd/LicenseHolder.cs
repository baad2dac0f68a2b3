/*
 * Holds the latest license and treats its ValidTo as a number of seconds counted from the moment
 * it was set.
 */
using System;
using System.Diagnostics;

namespace App.Services.Ofd;

public class LicenseHolder : ILicenseHolder
{
    private LicenseInfo? _license;
    private DateTime? _activeTo;
    private readonly Stopwatch _sw = new Stopwatch();

    public bool HasLicense()
    {
        if (_license == null) return false;
        // For ValidTo 3600, this is true for one hour after SetLicense, measured by the stopwatch
        // that SetLicense restarts.
        return _license.ValidTo > _sw.Elapsed.TotalSeconds;
    }
    
    public void SetLicense(LicenseInfo? license)
    {
        _license = license;
        _activeTo = (license == null) ? null : DateTime.Now.AddSeconds(license.ValidTo);
        _sw.Restart();        
    }

    public string GetFnNumber()
    {
        return _license?.FsNumber ?? throw new InvalidOperationException("No license");
    }

    public DateTime? GetActiveTo()
        => _activeTo;
}

public record LicenseInfo(string FsNumber, long ValidTo);
