/*
 * Runs the HTTP API against the shared test host. Each test starts with a licence and settings
 * written by the constructor, and Dispose clears both. Code checks through v1 to v3 are tested for
 * answer layout, code order, group ids, copy isolation, and the mapping of catalogue types to
 * statuses. Info and instance-info answers are checked against the saved settings, and it is
 * checked which endpoints need the licence.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using App.Database;
using App.Services.Ofd;
using App.Services.PredefinedItemCodes;
using App.Services.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests;

/// <summary>
/// The collection shares one AppFactory with OfdTests, and xUnit runs a collection's tests one at a
/// time. That keeps changes to the licence and settings singletons from racing.
/// </summary>
[Collection("app")]
public class ApiTests : IDisposable
{
    // Catalogue entries: 1 and 3 Online, 21 emergency, 906 unavailable, 907 timeout.
    private const string Code1 = "MDEwNDY3MDU0MDE3NjA5OTIxNSdXOVVtHTkzZEdWeg==";
    private const string Code3 = "MDEwNDYyOTMwODg3NzA0NDIxRHprY1l0Mh04MDA1MDkwMDAwHTkzZEdWeg==";

    /// <summary>
    /// Code checks need client_info; the test without it expects 400.
    /// </summary>
    private static readonly object ClientInfo = new { name = "n", version = "1", id = "1", token = "t" };

    private readonly AppFactory _factory;
    private readonly HttpClient _client;
    /// <summary>
    /// This is the host's singleton, so SetLicense affects every later request until it is reset.
    /// </summary>
    private readonly LicenseHolder _license;

    public ApiTests(AppFactory factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
        _license = factory.Services.GetRequiredService<LicenseHolder>();
        // The info tests expect this FS number back as fnSerial.
        _license.SetLicense(new LicenseInfo("9999078900012345", 3600));
        // Written to settings.json in the data folder, which is read again on every request.
        factory.Services.GetRequiredService<ISettingsRepository>().SaveSettings(new PiotSettings
        {
            tspiotId = "ts-1", kktSerial = "kkt-2", kktInn = "7700000000"
        });
    }

    public void Dispose()
    {
        // Clears the licence and empties the settings so the next test starts from nothing.
        _license.SetLicense(null);
        _factory.Services.GetRequiredService<ISettingsRepository>().SaveSettings(new PiotSettings());
    }

    private async Task<(HttpStatusCode, JsonElement)> Post(string url, object body)
    {
        var response = await _client.PostAsJsonAsync(url, body);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body becomes a default JsonElement instead of failing in JsonDocument.Parse.
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement);
    }

    private async Task<(HttpStatusCode, JsonElement)> Get(string url)
    {
        var response = await _client.GetAsync(url);
        // Unlike Post, this always parses, so every GET here must return JSON.
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    [Fact]
    public async Task CodesCheckV1WrapsTheCatalogueAnswer()
    {
        var (status, json) = await Post("/api/v1/codes/check", new { codes = new[] { Code1 }, client_info = ClientInfo });

        Assert.Equal(HttpStatusCode.OK, status);
        // V1 nests the answer twice: codesResponse.codesResponse[0].
        var info = json.GetProperty("codesResponse").GetProperty("codesResponse")[0];
        Assert.Equal("04670540176099", info.GetProperty("codes")[0].GetProperty("gtin").GetString());
        // found comes straight from the catalogue entry, not from any real lookup.
        Assert.False(info.GetProperty("codes")[0].GetProperty("found").GetBoolean());
    }

    [Fact]
    public async Task CodesCheckV2AnswersEachCodeInOrderWithGroupsAndRequestIds()
    {
        // The row stays in the shared temporary database for later tests in the collection.
        await using (var db = _factory.Services.GetRequiredService<Storage>().CreateContext())
        {
            db.BarcodeGroups.Add(new BarcodeGroup { Gtin = "4670540176099", GroupId = 15 });
            await db.SaveChangesAsync();
        }

        var (status, json) = await Post("/api/v2/codes/check", new { codes = new[] { Code3, Code1 }, client_info = ClientInfo });

        Assert.Equal(HttpStatusCode.OK, status);
        var info = json.GetProperty("codesResponse")[0];
        // reqId must be a fresh GUID, unlike the empty one stored in the catalogue.
        Assert.True(Guid.TryParse(info.GetProperty("reqId").GetString(), out _));
        // Only checks that the timestamp is a large millisecond count, not zero.
        Assert.True(info.GetProperty("reqTimestamp").GetInt64() > 1_700_000_000_000);
        var codes = info.GetProperty("codes");
        // Both codes end up in the single info, in request order, Code3 first.
        Assert.Equal(2, codes.GetArrayLength());
        Assert.Equal("010462930887704421DzkcYt2\u001d8005090000\u001d93dGVz", codes[0].GetProperty("cis").GetString());
        Assert.Equal("[1]", codes[0].GetProperty("groupIds").GetRawText());
        Assert.Equal("0104670540176099215'W9Um\u001d93dGVz", codes[1].GetProperty("cis").GetString());
        // The row added above has GTIN 4670540176099, and the answer's GTIN is 04670540176099, yet
        // the group 15 is found, so the lookup matches across the leading zero.
        Assert.Equal("[15]", codes[1].GetProperty("groupIds").GetRawText());

        // The catalogue keeps its answers as loaded.
        var entry = _factory.Services.GetRequiredService<PredefinedItemCodesRepository>().SearchPredefined(Code1)!;
        // The catalogue copy still has an empty reqId and null groupIds, so the answer was built
        // on a copy.
        Assert.Equal("", entry.Response!.codesResponse[0].reqId);
        Assert.Null(entry.Response.codesResponse[0].codes![0].groupIds);
    }

    [Fact]
    public async Task CodesCheckV3ChecksEachCis()
    {
        var (status, json) = await Post("/api/v3/codes/check", new { codes = new[] { new { cis = Code3 } }, client_info = ClientInfo });

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("04629308877044", json.GetProperty("codesResponse")[0].GetProperty("codes")[0].GetProperty("gtin").GetString());
    }

    /// <summary>
    /// Each case maps one catalogue type to a status: emergency 203, unavailable 514 with the 1500
    /// ms timeout added to the message, timeout 504 with no body check, and unknown 400.
    /// </summary>
    [Theory]
    [InlineData("MDEwNDY3MDU0MDE3NjA5OTIxNUxwR0t5HTkzZEdWeg==", 203, "Аварийный режим")]
    [InlineData("MDEwNDgxMzQ0NTAwMzI5MzIxNVRtaVYsZ1x1MDAxZDkzZEdWeg==", 514, "Не удалось получить ответ от ГИС МТ или ЛМ ЧЗ за 1500 мс")]
    [InlineData("MDEwNDY3MDU0MDE3NjA5OTIxNU1wR0t5HTkzZEdWeg==", 504, null)]
    [InlineData("dW5rbm93bg==", 400, "Неизвестный код маркировки: dW5rbm93bg==")]
    public async Task CodesCheckMapsTheCodeTypeToItsStatus(string code, int expectedStatus, string? expectedMessage)
    {
        // The failing code comes second: it decides the answer even after an Online one.
        var (status, json) = await Post("/api/v2/codes/check", new { codes = new[] { Code1, code }, client_info = ClientInfo });

        Assert.Equal(expectedStatus, (int)status);
        if (expectedMessage != null)
        {
            // Error bodies repeat the HTTP status in their code field.
            Assert.Equal(expectedStatus, json.GetProperty("code").GetInt32());
            Assert.Equal(expectedMessage, json.GetProperty("message").GetString());
        }
    }

    [Fact]
    public async Task CodesCheckWithoutClientInfoIsABadRequestWithDetails()
    {
        // Model validation rejects the missing client_info before the builder runs.
        var (status, json) = await Post("/api/v1/codes/check", new { codes = new[] { Code1 } });

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Ошибка в данных запроса", json.GetProperty("message").GetString());
        // details lists the validation errors and must not be empty.
        Assert.NotEqual(0, json.GetProperty("details").GetArrayLength());
    }

    [Fact]
    public async Task CodesCheckThatFailsStillGetsTheErrorHandlersAnswerThroughTheRequestLog()
    {
        // A null code fails in the catalogue lookup; the development error page answers it.
        var response = await _client.PostAsJsonAsync("/api/v1/codes/check", new { codes = new string?[] { null }, client_info = ClientInfo });

        // The test host runs in the Development environment, so the developer exception page
        // answers with 500. The request logger in front of it does not replace that answer.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("ArgumentNullException", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CodesCheckNeedsALicence()
    {
        // Cleared only for this test; the next test's constructor sets the licence again.
        _license.SetLicense(null);

        var (status, json) = await Post("/api/v3/codes/check", new { codes = new[] { new { cis = Code1 } }, client_info = ClientInfo });

        // A missing licence gives 403 with the exception's message.
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Equal("Отсутствует лицензия", json.GetProperty("message").GetString());
    }

    [Fact]
    public async Task InfoV1GivesTheSettingsAndTheFnSerial()
    {
        var (status, json) = await Get("/api/v1/info");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("ts-1", json.GetProperty("tspiotId").GetString());
        Assert.Equal("kkt-2", json.GetProperty("kktSerial").GetString());
        Assert.Equal("7700000000", json.GetProperty("kktInn").GetString());
        // Equals the FS number of the licence set in the constructor.
        Assert.Equal("9999078900012345", json.GetProperty("fnSerial").GetString());
        // A string in v1, compared with the number checked in v2.
        Assert.Equal("1500", json.GetProperty("codesCheckTimeout").GetString());
    }

    [Fact]
    public async Task InfoV2AddsVersionAndAnInactiveLocalModule()
    {
        var (status, json) = await Get("/api/v2/info");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("ts-1", json.GetProperty("tspiotId").GetString());
        Assert.Equal(1500, json.GetProperty("codesCheckTimeout").GetInt32());
        // The local module block is always inactive, with status "0".
        Assert.Equal("0", json.GetProperty("lm").GetProperty("status").GetString());
        // Taken from the assembly version, which the build gives a value.
        Assert.False(string.IsNullOrEmpty(json.GetProperty("version").GetString()));
    }

    [Fact]
    public async Task InstanceInfoNeedsTheTsIdButNoLicence()
    {
        // With no licence and empty settings, the only failure left is the missing TS id.
        _license.SetLicense(null);
        _factory.Services.GetRequiredService<ISettingsRepository>().SaveSettings(new PiotSettings());

        var (status, json) = await Get("/api/v1/instances/info/1");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Не указан идентификатор ТС ПИоТ", json.GetProperty("message").GetString());

        // Saved settings are seen by the next request without a restart.
        _factory.Services.GetRequiredService<ISettingsRepository>().SaveSettings(new PiotSettings { tspiotId = "ts-9" });
        (status, json) = await Get("/api/v1/instances/info/1");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("ts-9", json.GetProperty("tspiotId").GetString());
        // The URL is fixed to loopback and MainPort, whatever host the test client used.
        Assert.Equal("https://127.0.0.1:51401", json.GetProperty("url").GetString());
    }
}
