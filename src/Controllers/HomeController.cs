/*
 * Serves the web pages for status, predefined mark groups and settings. Index gathers stored
 * settings, license data, the address list and process status flags into one HomeIndexModel. The
 * four marks actions render the same "Marks" view and differ only in which repository group they
 * pass. The settings GET and POST pair copies stored settings into EditSettingsModel, then writes
 * the edited fields back into a freshly read settings object.
 */
using App.Services.Ofd;
using App.Services.PredefinedItemCodes;
using App.Services.Settings;
using Microsoft.AspNetCore.Mvc;

namespace App.Controllers;

[ApiExplorerSettings(IgnoreApi = true)]
public class HomeController : Controller
{
    private readonly ISettingsRepository _settingsRepo;
    private readonly PredefinedItemCodesRepository _repo;
    private readonly LicenseHolder _license;
    private readonly OfdService _service;

    public HomeController(
        ISettingsRepository settingsRepo,
        PredefinedItemCodesRepository repo,
        LicenseHolder license,
        OfdService service)
    {
        _settingsRepo = settingsRepo;
        _repo = repo;
        _license = license;
        _service = service;
    }
    
    public IActionResult Index()
    {
        var settings = _settingsRepo.ReadSettings();
        var addressList = _service.GetAddressList();
        // FnSerial shows "-" without a license because GetFnNumber is only called after
        // HasLicense. OfdUrl joins every address with ", ", so an empty list gives an empty
        // string.
        return View(new HomeIndexModel
        {
            SettingsPath = _settingsRepo.GetSettingsFolder(),
            TspiotId = settings.tspiotId,
            KktSerial = settings.kktSerial,
            FnSerial = _license.HasLicense() ? _license.GetFnNumber() : "-",
            KktInn = settings.kktInn,
            DontStore = settings.DontStore,
            HasLicense = _license.HasLicense(),
            OfdUrl = string.Join(", ", addressList.Select(x => x.Address)),
            PiotUrl = $"https://127.0.0.1:{AppConstants.MainPort}",
            IsOfdServiceStarted = ProgramStatus.IsOfdServiceStarted,
            IsOrchestratorStarted = ProgramStatus.IsOrchestratorStarted,
            OfdServicePort = AppConstants.OfdServicePort,
            OrchestratorPort = AppConstants.OrchestratorPort,
            LicenseActiveTo = _license.GetActiveTo(),
            OfdUrls = addressList
        });
    }

    [Route("marks/errors")]
    public IActionResult ErrorMarks()
    {
        return View("Marks", new MarkGroupModel
        {
            Group = _repo.Errors
        });
    }

    [Route("marks/common")]
    public IActionResult CommonMarks()
    {
        return View("Marks", new MarkGroupModel
        {
            Group = _repo.Common
        });
    }
    
    [Route("marks/pharma")]
    public IActionResult PharmaMarks()
    {
        return View("Marks", new MarkGroupModel
        {
            Group = _repo.Pharma
        });
    }

    [Route("marks/li")]
    public IActionResult LightIndustryMarks()
    {
        return View("Marks", new MarkGroupModel
        {
            Group = _repo.LightIndustry
        });
    }

    [Route("settings")]
    public IActionResult Settings()
    {
        var settings = _settingsRepo.ReadSettings();
        return View("Settings", new EditSettingsModel()
        {
            TspiotId = settings.tspiotId,
            KktSerial = settings.kktSerial,
            KktInn = settings.kktInn,
            StoreDocuments = !settings.DontStore,
        });
    }
    
    [HttpPost("settings")]
    public IActionResult Settings(EditSettingsModel model)
    {
        // Invalid input re-renders the form with the posted values and validation messages and
        // saves nothing.
        if (!ModelState.IsValid)
        {
            return View(model);
        }
        
        // Settings are read again and only four fields change, so other stored values pass through
        // the save unchanged.
        var settings = _settingsRepo.ReadSettings();
        settings.kktSerial = model.KktSerial;
        settings.kktInn = model.KktInn;
        settings.tspiotId = model.TspiotId;
        // The form asks whether to store documents, while settings keep the opposite flag. Ticking
        // the box therefore saves DontStore as false.
        settings.DontStore = !model.StoreDocuments;
        
        _settingsRepo.SaveSettings(settings);

        // Redirecting after a successful save means a browser refresh repeats the GET of Index,
        // not the POST.
        return RedirectToAction(nameof(Index));
    }
}
