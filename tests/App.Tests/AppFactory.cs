using System.Collections.Concurrent;
using System.Net;
using System.Runtime.CompilerServices;
using App.Database;
using App.Middleware;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace App.Tests;

/// <summary>
/// The program as Program builds it, with the database on a temporary file and the OFD vendor's
/// server replaced by <see cref="OfdHandler"/>. One host serves every test of the collection.
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"app-tests-{Guid.NewGuid():N}.db");

    public AppFactory()
    {
        File.Delete(Path.Combine(AppConstants.DataFolder, "settings.json"));

        // The request logger takes its logger once, in a static field: it gets one that the tests
        // read before Program sets its own.
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new Collector(RequestLog)).CreateLogger();
        RuntimeHelpers.RunClassConstructor(typeof(RequestLoggerMiddleware).TypeHandle);
    }

    public ConcurrentQueue<LogEvent> RequestLog { get; } = new();

    /// <summary>
    /// The paths of the program's calls to the vendor's server.
    /// </summary>
    public ConcurrentQueue<string> OfdRequests { get; } = new();

    /// <summary>
    /// Answers the program's calls to the vendor's server; by default it refuses, as the real one does.
    /// </summary>
    public Func<HttpRequestMessage, Task<HttpResponseMessage>> OfdHandler { get; set; } = Refuse;

    public static Task<HttpResponseMessage> Refuse(HttpRequestMessage rq) =>
        Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden));

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("OfdUrl", "http://ofd.test/");
        builder.ConfigureTestServices(services =>
        {
            services.AddSingleton(new Storage(_dbPath));
            services.AddSingleton<IHttpClientFactory>(new OfdClientFactory(this));
        });
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_dbPath);
    }

    private class OfdClientFactory(AppFactory factory) : DelegatingHandler, IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(this, false);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            factory.OfdRequests.Enqueue(request.RequestUri!.AbsolutePath);
            return factory.OfdHandler(request);
        }
    }

    private class Collector(ConcurrentQueue<LogEvent> events) : ILogEventSink
    {
        public void Emit(LogEvent logEvent) => events.Enqueue(logEvent);
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFactory>;
