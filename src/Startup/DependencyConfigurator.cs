/*
 * Registers the application's services in the dependency container, adds its background hosted
 * services in a separate call, and gives Kestrel a default HTTPS certificate taken from an
 * embedded resource. Services added with AddSingleton share one instance for the application's
 * lifetime.
 */
using App.Controllers.BarcodeGroups;
using App.Services;
using App.Services.Ofd;
using App.Services.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;
using App.Services.PredefinedItemCodes;
using App.Utils;

namespace App.Startup;

public static class DependencyConfigurator
{
    public static void ConfigureDependencies(this WebApplicationBuilder webApplicationBuilder, LicenseHolder licenseHolder)
    {
        var serviceCollection = webApplicationBuilder.Services;
        serviceCollection.AddSingleton<ISettingsRepository, SettingsRepository>();
        serviceCollection.AddSingleton<EpiotResponseBuilder>();
        serviceCollection.AddSingleton<IBarcodeGroupService, BarcodeGroupService>();

        serviceCollection.AddSingleton<PredefinedItemCodesRepository>();
        serviceCollection.AddSingleton<OfdService>();
        serviceCollection.AddSingleton<FsDocumentProcessor>();
        serviceCollection.AddSingleton<HalService>();
        // The caller's ready-made license holder is registered as an existing instance, not built
        // by the container.
        serviceCollection.AddSingleton<LicenseHolder>(licenseHolder);
        // Resolving the interface returns that same registered object, so both service types share
        // one license holder instead of getting two.
        serviceCollection.AddSingleton<ILicenseHolder>(s => s.GetRequiredService<LicenseHolder>());
        serviceCollection.AddSingleton<OfdClient>();

        serviceCollection.AddSingleton<BarcodesImporter>();

        // A factory is needed because the storage constructor takes the database path, and the
        // storage is created only when first requested.
        serviceCollection.AddSingleton<Database.Storage>(_ => new Database.Storage(AppConstants.DbPath));

        // Registers IHttpClientFactory so components can get HttpClient instances from the
        // container.
        serviceCollection.AddHttpClient();
    }

    public static void ConfigureHostedServicesDependencies(this WebApplicationBuilder webApplicationBuilder)
    {
        var serviceCollection = webApplicationBuilder.Services;

        serviceCollection.AddHostedService<OfdHostedService>();
        serviceCollection.AddHostedService<LicenseCheckerHostedService>();
    }

    public static IWebHostBuilder ConfigureHttpsCertificate(this IWebHostBuilder webHostBuilder)
    {
        return webHostBuilder.ConfigureKestrel(c =>
        {
            // Applies to every HTTPS endpoint that has no certificate of its own, and loads the
            // certificate bytes from the resource named app.pfx in Program's assembly.
            c.ConfigureHttpsDefaults(o =>
            {
                var certData = ResourceHelper.GetResourceAsBytes(typeof(Program), "app.pfx");
                var cert = new X509Certificate2(certData, "<CERTIFICATE_PASSWORD>");
                o.ServerCertificate = cert;
            });
        });
    }
}
