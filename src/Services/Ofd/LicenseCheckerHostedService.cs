/*
 * Runs the license check in the background at startup and retries after a 60-second pause whenever
 * the call throws.
 */
using Microsoft.Extensions.Hosting;
using Serilog;


namespace App.Services.Ofd;

public class LicenseCheckerHostedService : BackgroundService
{
    private readonly FsDocumentProcessor _documentProcessor;
    private static readonly ILogger Log = Serilog.Log.ForContext<LicenseCheckerHostedService>();
    private static readonly TimeSpan IterationTimeout = TimeSpan.FromSeconds(60);

    public LicenseCheckerHostedService(FsDocumentProcessor documentProcessor)
    {
        _documentProcessor = documentProcessor;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Yielding returns control to the host, so startup is not held up by the first request.
        await Task.Yield();
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _documentProcessor.CheckLicense();
                // Any call that completes ends the loop, even one whose reply cleared the license;
                // no further checks are scheduled here.
                break;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка запроса лицензии");
            }
            try
            {
                await Task.Delay(IterationTimeout, stoppingToken);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
