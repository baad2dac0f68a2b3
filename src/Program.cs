/*
 * Starts the program. It sets the Serilog logger and builds the web host with its dependencies and
 * HTTPS certificate. Before serving, it runs the database migrations. Kestrel listens on two
 * loopback ports: HTTPS for the API and pages, plain HTTP for the orchestrator. Once the host
 * reports it has started, the orchestrator is marked started.
 */
using System.Net;
using App.Database;
using App.Database.Migrations;
using App.Database.Migrations.Framework;
using App.Middleware;
using App.Services.Ofd;
using App.Startup;
using Serilog;
using Serilog.Events;

namespace App;

public class Program
{
    public static async Task Main(string[] args)
    {
        // Set first: classes take their loggers from it in static fields.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .MinimumLevel.Override("System", LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .WriteTo.Console()
            .CreateLogger();

        var builder = WebApplication.CreateBuilder(args);
        builder.Host.UseSerilog();

        builder.ConfigureDependencies(new LicenseHolder());
        builder.ConfigureHostedServicesDependencies();
        builder.WebHost.ConfigureHttpsCertificate();
        builder.WebHost.ConfigureKestrel(o =>
        {
            // Loopback only, so the API is not reachable from other machines.
            o.Listen(IPAddress.Loopback, AppConstants.MainPort, l => l.UseHttps());
            o.Listen(IPAddress.Loopback, AppConstants.OrchestratorPort);
        });

        builder.Services.AddControllersWithViews();
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen();

        var app = builder.Build();

        // Migrations finish before RunAsync, so no request sees an old schema; the context is
        // disposed before serving starts.
        await using (var db = app.Services.GetRequiredService<Storage>().CreateContext())
        {
            await db.ExecuteMigrationsAsync(DbMigrations.Main);
        }

        // Added first, so the request logger wraps everything after it, static files included.
        app.UseMiddleware<RequestLoggerMiddleware>();
        app.UseStaticFiles();
        app.UseSwagger();
        app.UseSwaggerUI();
        app.MapDefaultControllerRoute();

        // Set only once the host has started.
        app.Lifetime.ApplicationStarted.Register(() => ProgramStatus.IsOrchestratorStarted = true);

        await app.RunAsync();
    }
}
