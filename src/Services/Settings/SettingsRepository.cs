namespace App.Services.Settings;

/// <summary>
/// Keeps the settings in settings.json in the data folder; a missing file reads as empty settings.
/// </summary>
public class SettingsRepository : ISettingsRepository
{
    private const string FileName = "settings.json";

    public PiotSettings ReadSettings()
    {
        var path = GetSettingsPath();
        if (!File.Exists(path))
            return new PiotSettings();

        return File.ReadAllText(path).JsonDeserialize<PiotSettings>() ?? new PiotSettings();
    }

    public string GetSettingsFolder() => AppConstants.DataFolder;

    public void SaveSettings(PiotSettings settings)
    {
        File.WriteAllText(GetSettingsPath(), settings.JsonSerialize());
    }

    private string GetSettingsPath() => Path.Combine(GetSettingsFolder(), FileName);
}
