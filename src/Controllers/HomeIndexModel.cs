/*
 * View data for the home page, filled once by HomeController.Index. FnSerial holds "-" without a
 * license, and OfdUrl is the comma-joined text of OfdUrls. LicenseActiveTo and OfdUrls are
 * nullable, so the view must handle missing values.
 */
using App.Services.Ofd;

namespace App.Controllers;

public class HomeIndexModel
{
    public required string SettingsPath { get; set; }
    
    public required string TspiotId { get; set; }

    public required string KktSerial { get; set; }

    public required string FnSerial { get; set; }

    public required string KktInn { get; set; }

    public required bool DontStore { get; set; }

    public required bool HasLicense { get; set; }
    
    public required string PiotUrl { get; set; }
    
    public required string OfdUrl { get; set; }
    
    public required bool IsOfdServiceStarted { get; set; }
    
    public required int OfdServicePort { get; set; }
    
    public required bool IsOrchestratorStarted { get; set; }
    
    public required int OrchestratorPort { get; set; }

    public required DateTime? LicenseActiveTo { get; set; }

    public required IReadOnlyList<AddressInfo>? OfdUrls { get; set; }
}
