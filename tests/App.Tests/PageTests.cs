/*
 * Drives the app's HTML pages and form posts through the shared test host and checks the HTML and
 * JSON they return. GetPage requires a 200 and HTML-decodes the body, so assertions can use
 * literal quotes and Cyrillic text. PostForm and Import first load a form page to scrape its
 * antiforgery token, then send it with their fields. Tests in the "app" collection share one host,
 * so settings and barcode groups carry over between tests; each test here sets up the state it
 * asserts on.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using App.Services.Settings;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests;

[Collection("app")]
public class PageTests(AppFactory factory)
{
    /// <summary>
    /// Redirects are not followed, so a successful post shows up as a 302 with a Location header
    /// instead of the page it points to.
    /// </summary>
    private readonly HttpClient _client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    private async Task<string> GetPage(string url)
    {
        var response = await _client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Decoding turns entities back into characters, so expected fragments such as quoted JSON
        // or attribute values match as written.
        return WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Takes the antiforgery token from the form page, as a browser does, and posts the fields.
    /// </summary>
    private async Task<string> Token(string formUrl) =>
        Regex.Match(await GetPage(formUrl), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// formUrl is the page whose form supplies the token, and url is where the post goes. The token
    /// is appended after the caller's fields, and the GET that fetches it happens on the same
    /// client just before the post.
    /// </summary>
    private async Task<HttpResponseMessage> PostForm(string formUrl, string url, params (string Name, string Value)[] fields)
    {
        var token = await Token(formUrl);
        var content = new FormUrlEncodedContent(fields
            .Select(x => new KeyValuePair<string, string>(x.Name, x.Value))
            .Append(new("__RequestVerificationToken", token)));
        return await _client.PostAsync(url, content);
    }

    /// <summary>
    /// Sends the CSV as a multipart file upload named groups.csv; bool.ToString makes the option
    /// fields "True" or "False". The token comes from the list page, not from the import URL.
    /// </summary>
    private async Task<HttpResponseMessage> Import(string csv, bool clear, bool replace)
    {
        var content = new MultipartFormDataContent
        {
            { new StringContent(await Token("/barcode-groups")), "__RequestVerificationToken" },
            { new StringContent(clear.ToString()), "ClearDatabase" },
            { new StringContent(replace.ToString()), "ReplaceExisting" },
            { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(csv)), "File", "groups.csv" }
        };
        return await _client.PostAsync("/barcode-groups/import", content);
    }

    /// <summary>
    /// Each page is fetched once and only has to contain one fragment of its expected content.
    /// </summary>
    [Theory]
    [InlineData("/", "https://127.0.0.1:51401")]
    [InlineData("/marks/common", "MDEwNDY3MDU0MDE3NjA5OTIxNSdXOVVtHTkzZEdWeg==")]
    [InlineData("/marks/pharma", "Марки лекарственных препаратов")]
    [InlineData("/marks/li", "Марки товаров легкой промышленности")]
    [InlineData("/marks/errors", "Не удалось получить ответ от ГИС МТ или ЛМ ЧЗ за 1500 мс")]
    [InlineData("/settings", "Сохранять документы в ОФД")]
    [InlineData("/barcode-groups", "Всего:")]
    public async Task PageShowsItsContent(string url, string expected)
    {
        Assert.Contains(expected, await GetPage(url));
    }

    [Fact]
    public async Task MarksPageShowsEachEntryWithItsAnswer()
    {
        var page = await GetPage("/marks/common");

        Assert.Contains("5.7.Продажа товара с истекшим сроком годности", page);
        Assert.Contains("src=\"/img/marks/7.png\"", page);
        Assert.Contains("0104670540176099215<pGKy\u001d93dGVz", page);
        Assert.Contains("\"expireDate\": \"2024-01-31\"", page);
    }

    [Fact]
    public async Task SettingsWithAnEmptyFieldShowMessageAndSaveNothing()
    {
        var settings = factory.Services.GetRequiredService<ISettingsRepository>();
        // The "kept" value is saved first so the test can prove that the rejected post below
        // changed nothing.
        settings.SaveSettings(new PiotSettings { tspiotId = "kept" });

        // The empty KktSerial fails validation, so the form comes back with status 200 and its
        // message instead of a redirect.
        var response = await PostForm("/settings", "/settings", ("TspiotId", "new"), ("KktSerial", ""), ("KktInn", "1"), ("StoreDocuments", "true"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Не указан ЗН ККТ", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        Assert.Equal("kept", settings.ReadSettings().tspiotId);
    }

    [Fact]
    public async Task SettingsSaveRedirectsAndStatusPageShowsThem()
    {
        var response = await PostForm("/settings", "/settings", ("TspiotId", "ts-77"), ("KktSerial", "00106708967890"), ("KktInn", "7701234567"), ("StoreDocuments", "false"));

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // OriginalString gives the relative Location exactly as the server sent it.
        Assert.Equal("/", response.Headers.Location?.OriginalString);
        var page = await GetPage("/");
        Assert.Contains("<td>ts-77</td>", page);
        Assert.Contains("<td>00106708967890</td>", page);
        Assert.Contains("<td>7701234567</td>", page);
        // A false StoreDocuments value must show up as the "no" text in its table cell.
        Assert.Contains("<th>Сохранять документы в ОФД</th><td>нет</td>", page);
        Assert.Contains("value=\"ts-77\"", await GetPage("/settings"));
    }

    [Fact]
    public async Task BarcodeGroupIsCreatedEditedAndDeleted()
    {
        var created = await PostForm("/barcode-groups/new", "/barcode-groups/new", ("Group", "3"), ("Gtin", "4601111111111"));
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        Assert.Contains("3. Табачная продукция", await GetPage("/barcode-groups?gtin=4601111111111"));

        // The filter is a twelve-digit prefix of the saved GTIN, so a count of 1 depends on
        // partial matching. The row id is then taken from the edit link in the returned HTML.
        var rows = await _client.GetAsync("/barcode-groups/rows?gtin=460111111111&skip=0");
        Assert.Equal("1", rows.Headers.GetValues("X-Total-Count").Single());
        var id = Regex.Match(await rows.Content.ReadAsStringAsync(), "/barcode-groups/edit/(\\d+)").Groups[1].Value;

        // The same GTIN with a different group must be rejected: the form returns 200 with the
        // duplicate message, and no second row is added.
        var duplicate = await PostForm("/barcode-groups/new", "/barcode-groups/new", ("Group", "15"), ("Gtin", "4601111111111"));
        Assert.Equal(HttpStatusCode.OK, duplicate.StatusCode);
        Assert.Contains("Для введенного штрихкода уже указана группа", WebUtility.HtmlDecode(await duplicate.Content.ReadAsStringAsync()));

        // The id is sent both in the route and as the Id field.
        var edited = await PostForm($"/barcode-groups/edit/{id}", $"/barcode-groups/edit/{id}", ("Id", id), ("Group", "15"), ("Gtin", "4601111111111"));
        Assert.Equal(HttpStatusCode.Redirect, edited.StatusCode);
        Assert.Contains("15. Пиво", await GetPage("/barcode-groups?gtin=4601111111111"));

        // The delete post carries only the antiforgery token.
        var deleted = await PostForm($"/barcode-groups/delete/{id}", $"/barcode-groups/delete/{id}");
        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        Assert.Contains("Всего: <span id=\"total\">0</span>", await GetPage("/barcode-groups?gtin=4601111111111"));
    }

    [Fact]
    public async Task RowsArePagedWithTheTotal()
    {
        // Builds 150 lines of "47" plus an 11-digit zero-padded index; for example, i = 5 gives
        // "4700000000005,3". Clearing first removes rows left by other tests, so the prefix
        // matches only these.
        var csv = string.Join("\n", Enumerable.Range(0, 150).Select(i => $"47{i:D11},3"));
        Assert.Equal(HttpStatusCode.OK, (await Import(csv, clear: true, replace: true)).StatusCode);

        var page = await GetPage("/barcode-groups?gtin=47");
        // One tr belongs to the header, so the first page renders 100 data rows.
        Assert.Equal(100, Regex.Matches(page, "<tr>").Count - 1);

        var rows = await _client.GetAsync("/barcode-groups/rows?gtin=47&skip=100");
        // The header holds the full filtered count of 150, while skip=100 returns only the last 50
        // rows, with no header row in the fragment.
        Assert.Equal("150", rows.Headers.GetValues("X-Total-Count").Single());
        Assert.Equal(50, Regex.Matches(await rows.Content.ReadAsStringAsync(), "<tr>").Count);
    }

    [Fact]
    public async Task ImportCountsRowsAddedOrChangedAndHonoursItsOptions()
    {
        await PostForm("/barcode-groups/new", "/barcode-groups/new", ("Group", "3"), ("Gtin", "4609999999999"));

        // The clear option removes the row created above, and the blank line is skipped, so only
        // the two data lines count.
        Assert.Equal(2, await ImportCount("4602222222221,3\n\n4602222222222,15\n", clear: true, replace: true));
        Assert.Contains("Всего: <span id=\"total\">0</span>", await GetPage("/barcode-groups?gtin=4609999999999"));

        // With replace off, the existing GTIN keeps group 3 and only the new GTIN counts.
        Assert.Equal(1, await ImportCount("4602222222221,8\n4602222222223,8\n", clear: false, replace: false));
        Assert.Contains("3. Табачная продукция", await GetPage("/barcode-groups?gtin=4602222222221"));

        // With replace on, the existing row changes to group 8 and counts as one change.
        Assert.Equal(1, await ImportCount("4602222222221,8\n", clear: false, replace: true));
        Assert.Contains("8. Молочная продукция", await GetPage("/barcode-groups?gtin=4602222222221"));
    }

    private async Task<int> ImportCount(string csv, bool clear, bool replace)
    {
        var response = await Import(csv, clear, replace);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // A successful import answers with JSON whose "count" holds the number of rows added or
        // changed.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("count").GetInt32();
    }

    [Fact]
    public async Task ImportOfABadLineNamesItAndChangesNothing()
    {
        Assert.Equal(1, await ImportCount("4603333333331,3\n", clear: true, replace: true));

        // The bad line is the third one because the blank line still counts in the numbering.
        // Clear is requested here too.
        var response = await Import("4603333333332,3\n\nno group here\n", clear: true, replace: true);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var message = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("message").GetString();
        Assert.Equal("Не удалось разобрать данные на 3 строке: некорректный формат", message);
        // The earlier row survives, so neither the clear nor the valid first line was applied when
        // a later line failed.
        Assert.Contains("3. Табачная продукция", await GetPage("/barcode-groups?gtin=4603333333331"));
    }
}
