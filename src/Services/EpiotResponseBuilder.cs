/*
 * Builds the answers to code checks, info requests and instance-info requests. Each code check
 * checks the licence, then looks every code up in the predefined catalogue. A catalogue type that
 * stands for a failure is turned into an exception. Otherwise the Online answers are deep-copied
 * and merged into one response, and each entry gets the group ids for its GTIN, a fresh request id
 * and a timestamp. Info answers combine the settings file with the licence holder's FN number.
 */
using App.Controllers.Api;
using App.Controllers.Api.Piot;
using App.Services.Ofd;
using App.Services.PredefinedItemCodes;
using App.Services.Settings;

namespace App.Services;

/// <summary>
/// Builds the API answers from the test-mark catalogue and the settings. Everything but the
/// orchestrator's instance info needs a licence.
/// </summary>
public class EpiotResponseBuilder
{
    private readonly PredefinedItemCodesRepository _repository;
    private readonly ILicenseHolder _licenseHolder;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IBarcodeGroupService _barcodeGroupService;

    public EpiotResponseBuilder(
        PredefinedItemCodesRepository repository,
        ILicenseHolder licenseHolder,
        ISettingsRepository settingsRepository,
        IBarcodeGroupService barcodeGroupService)
    {
        _repository = repository;
        _licenseHolder = licenseHolder;
        _settingsRepository = settingsRepository;
        _barcodeGroupService = barcodeGroupService;
    }

    public CodesResponseV1 CreateCodesResponseV1(CodesRequestV1 rq)
    {
        // V1 nests the V2 answer one level deeper, so the licence check happens inside
        // CreateCodesResponseV2.
        return new CodesResponseV1
        {
            codesResponse = CreateCodesResponseV2(rq)
        };
    }

    public CodesResponse CreateCodesResponseV2(CodesRequestV1 rq)
    {
        CheckLicense();
        return CreateCodesResponse(rq.codes);
    }

    public CodesResponse CreateCodesResponseV3(CodesRequestV3 rq)
    {
        CheckLicense();
        // Only each entry's cis is used; any other fields in the entry are ignored.
        return CreateCodesResponse(rq.codes.Select(x => x.cis).ToArray());
    }

    public InfoResponseV1 CreateInfoResponseV1()
    {
        CheckLicense();
        var settings = _settingsRepository.ReadSettings();
        // V1 sends the timeout as the string "1500", while V2 sends it as a number.
        return new InfoResponseV1
        {
            tspiotId = settings.tspiotId,
            kktSerial = settings.kktSerial,
            fnSerial = _licenseHolder.GetFnNumber(),
            kktInn = settings.kktInn,
            codesCheckTimeout = AppConstants.CodesCheckTimeout.ToString()
        };
    }

    public InfoResponse CreateInfoResponseV2()
    {
        CheckLicense();
        var settings = _settingsRepository.ReadSettings();
        return new InfoResponse
        {
            tspiotId = settings.tspiotId,
            kktSerial = settings.kktSerial,
            fnSerial = _licenseHolder.GetFnNumber(),
            kktInn = settings.kktInn,
            codesCheckTimeout = AppConstants.CodesCheckTimeout,
            // There is no local module, so its block is empty and inactive.
            lm = new InfoResponseLm
            {
                version = "",
                status = "0",
                lastSync = "",
                token = "",
                expDate = "",
                ip = "",
                port = "",
                login = "",
                pass = ""
            },
            version = typeof(EpiotResponseBuilder).Assembly.GetName().Version?.ToString() ?? ""
        };
    }

    /// <summary>
    /// Needs no licence; an empty TS id is an error the orchestrator gets as 400.
    /// </summary>
    public InstanceInfoResponse CreateInstanceInfoResponse()
    {
        // Settings are read from the file on each call, so saved changes apply without a restart.
        var settings = _settingsRepository.ReadSettings();
        if (string.IsNullOrEmpty(settings.tspiotId))
            throw new ApplicationException("Не указан идентификатор ТС ПИоТ");

        // The URL is always loopback with MainPort, whatever address the request came in on.
        return new InstanceInfoResponse
        {
            tspiotId = settings.tspiotId,
            url = $"https://127.0.0.1:{AppConstants.MainPort}"
        };
    }

    private void CheckLicense()
    {
        // Runs before any settings or catalogue lookup, so an unlicensed call touches nothing.
        if (!_licenseHolder.HasLicense())
            throw new NoLicenseException();
    }

    /// <summary>
    /// Any code that is not Online decides the whole answer; otherwise the first code's answer
    /// carries the CodeInfo of every code in request order.
    /// </summary>
    private CodesResponse CreateCodesResponse(IReadOnlyList<string> codes)
    {
        if (codes.Count == 0)
            throw new ApplicationException("Не указаны коды маркировки");

        // ToArray runs every lookup before the type checks, so an unknown code fails with its own
        // message even when an earlier code would throw an emergency exception.
        var items = codes
            .Select(code => _repository.SearchPredefined(code)
                            ?? throw new ApplicationException($"Неизвестный код маркировки: {code}"))
            .ToArray();

        // The first non-Online item in request order decides. For example, [Online, Timeout,
        // OnlineEmergency] throws TimeoutException.
        foreach (var item in items)
        {
            // Types not listed fall through and are answered from their catalogue response.
            switch (item.Type)
            {
                case PredefinedItemCodeType.OnlineEmergency:
                    throw new OnlineEmergencyModeException();
                case PredefinedItemCodeType.PiotUnavailable:
                    throw new PiotUnavailableException();
                case PredefinedItemCodeType.Timeout:
                    throw new TimeoutException();
            }
        }

        // Copies, so the catalogue keeps the answers as loaded.
        var responses = items.Select(x => Copy(x.Response!)).ToArray();
        // Flattens every info of every copy and its codes, with null codes counted as none. Two
        // codes with one CodeInfo each give two entries, in request order.
        var codeInfos = responses.SelectMany(x => x.codesResponse).SelectMany(x => x.codes ?? []).ToArray();
        foreach (var codeInfo in codeInfos)
        {
            // Entries without a GTIN keep the groupIds they were copied with.
            if (codeInfo.gtin != null)
                codeInfo.groupIds = _barcodeGroupService.GetGroupFor(codeInfo.gtin);
        }

        // The first code's first info becomes the envelope, so its other fields come from that
        // code's catalogue answer.
        var info = responses[0].codesResponse[0];
        info.codes = codeInfos;
        // A new GUID for each request, because catalogue entries keep their own stored reqId.
        info.reqId = Guid.NewGuid().ToString();
        // Unix time in milliseconds, UTC.
        info.reqTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        return new CodesResponse
        {
            codesResponse = [info]
        };
    }

    private static CodesResponse Copy(CodesResponse response)
    {
        // A JSON round trip gives a deep copy, so the changes above never reach catalogue objects.
        return response.JsonSerialize().JsonDeserialize<CodesResponse>();
    }
}
