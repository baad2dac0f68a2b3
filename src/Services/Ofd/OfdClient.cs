/*
 * Posts requests as JSON to the server named by the OfdUrl setting and reads the JSON replies. Any
 * non-success status throws HttpRequestException to the caller.
 */
using System.Net.Http.Json;
using Serilog;

namespace App.Services.Ofd;

public class OfdClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private static readonly ILogger Log = Serilog.Log.ForContext<OfdClient>();

    public OfdClient(IHttpClientFactory httpClientFactory, IConfiguration configuration)
    {
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
    }

    public async Task<OfdDocumentRsp> Send(OfdDocumentRq rq)
    {
        var url = "api/v1/epiot/documents";
        Log.Debug("POST {OfdUrl} Сохранять документы: {SaveDocumentsValue}", url, rq.DontStore ? "нет" : "да");

        using var http = CreateClient();
        using var response = await http.PostAsJsonAsync(url, rq);
        Log.Debug("{OfdStatusCode}, {OfdReasonPhrase}", (int)response.StatusCode, response.StatusCode);
        // This check comes after the logging, so a failing status still reaches the log.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<OfdDocumentRsp>();
    }

    public async Task<CheckLicenseRsp> CheckLicense(CheckLicenseRq rq)
    {
        var url = "api/v1/epiot/license";
        Log.Debug("POST {OfdUrl}", url);

        using var http = CreateClient();
        using var response = await http.PostAsJsonAsync(url, rq);
        Log.Debug("{OfdStatusCode}, {OfdReasonPhrase}", (int)response.StatusCode, response.StatusCode);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CheckLicenseRsp>();
    }

    /// <summary>
    /// A new client is taken from the factory for each request. The relative paths resolve against
    /// BaseAddress, so a base address with a path must end with a slash or its last segment is
    /// replaced.
    /// </summary>
    private HttpClient CreateClient()
    {
        var http = _httpClientFactory.CreateClient();
        http.BaseAddress = new Uri(_configuration["OfdUrl"]!);
        http.Timeout = TimeSpan.FromSeconds(90);
        return http;
    }
}
