namespace App.Services.Settings;

/// <summary>
/// Register settings kept in settings.json; a missing value reads as empty.
/// </summary>
public class PiotSettings
{
    public string tspiotId { get; set; } = string.Empty;

    public string kktSerial { get; set; } = string.Empty;

    public string kktInn { get; set; } = string.Empty;

    /// <summary>
    /// Sent to the OFD server with every document.
    /// </summary>
    public bool DontStore { get; set; }
}
