using System.Net;
using App.Database;
using App.Database.Migrations.Framework;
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

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("{\"code\":403,\"message\":\"Отсутствует лицензия\",\"details\":[]}",
            await response.Content.ReadAsStringAsync());

        await using var db = factory.Services.GetRequiredService<Storage>().CreateContext();
        Assert.Equal(1, db.GetDbVersion());
        Assert.Equal(0, await db.BarcodeGroups.CountAsync(x => x.Gtin == "-"));
    }
}
