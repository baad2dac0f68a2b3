/*
 * Declares reading, saving and locating the folder of PiotSettings.
 */
namespace App.Services.Settings;

public interface ISettingsRepository
{
    PiotSettings ReadSettings();
    string GetSettingsFolder();
    void SaveSettings(PiotSettings settings);
}
