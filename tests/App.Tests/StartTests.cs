/*
 * Checks what the shared host does at start-up and for each request: the schema version, refusal
 * of the API without a licence, the licence request recorded in OfdRequests, the API-only Swagger
 * document, and request logging. The licence check and logging run outside the test's own request,
 * so Eventually polls for their effects.
 */
using System.Net;
using App.Database;
using App.Database.Migrations.Framework;
using App.Services.Ofd;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests;

[Collection("app")]
public class StartTests(AppFactory factory)
{
    [Fact]
    public async Task ProgramStartsWithSchemaAndRefusesApiWithoutLicence()
    {
        var client = factory.CreateClient();

        var response = await client.GetAsync("/api/v1/info");

        // Without a licence, the API answers 403 with this exact JSON body, including an empty
        // details array.
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("{\"code\":403,\"message\":\"Отсутствует лицензия\",\"details\":[]}",
            await response.Content.ReadAsStringAsync());

        await using var db = factory.Services.GetRequiredService<Storage>().CreateContext();
        Assert.Equal(1, db.GetDbVersion());
        Assert.Equal(0, await db.BarcodeGroups.CountAsync(x => x.Gtin == "-"));
    }

    /// <summary>
    /// Polls up to 50 times at 100 ms, about five seconds. The last assert re-checks, so the test
    /// fails only if the condition is still false after the wait.
    /// </summary>
    private static async Task Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task LicenceCheckAtStartAsksTheVendorWhoRefuses()
    {
        // Reading Services forces the host to build and start, which starts the licence check that
        // this test waits for.
        _ = factory.Services;

        await Eventually(() => factory.OfdRequests.Contains("/api/v1/epiot/license"));
        Assert.False(factory.Services.GetRequiredService<LicenseHolder>().HasLicense());
    }

    [Fact]
    public async Task SwaggerDescribesTheApiWithoutThePages()
    {
        var json = await factory.CreateClient().GetStringAsync("/swagger/v1/swagger.json");

        Assert.Contains("\"/api/v3/codes/check\"", json);
        Assert.Contains("\"/api/v1/instances/info/{deviceId}\"", json);
        // Page routes must be left out of the API description.
        Assert.DoesNotContain("barcode-groups", json);
        Assert.DoesNotContain("settings", json);
    }

    [Fact]
    public async Task EveryRequestIsLoggedOnceAndApiRequestsWithHeadersAndBodies()
    {
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Add("X-Register", "kkt-5");
        // The log is shared by the collection, so clearing it keeps entries from other tests out
        // of the counts.
        factory.RequestLog.Clear();

        await client.GetAsync("/api/v2/info");
        await client.GetAsync("/marks/errors");

        // Picks log messages that contain the path in quotes.
        string[] Logged(string path) => factory.RequestLog.Select(e => e.RenderMessage())
            .Where(m => m.Contains($"\"{path}\"")).ToArray();
        // Waits for the page request to be logged once. The API entry must then appear exactly
        // once, with the header value and the response body; the page entry must not include
        // headers.
        await Eventually(() => Logged("/marks/errors").Length == 1);
        var api = Assert.Single(Logged("/api/v2/info"));
        Assert.Contains("kkt-5", api);
        Assert.Contains("Отсутствует лицензия", api);
        Assert.DoesNotContain("X-Register", Logged("/marks/errors")[0]);
    }
}
