/*
 * Runs the TCP relay in the background and records in ProgramStatus whether it is running.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace App.Services.Ofd;

public class OfdHostedService : BackgroundService
{
    private readonly OfdService _service;
    private static readonly ILogger Log = Serilog.Log.ForContext<OfdHostedService>();

    public OfdHostedService(OfdService service)
    {
        _service = service;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.Yield();
        try
        {
            ProgramStatus.IsOfdServiceStarted = true;
            await _service.Start(stoppingToken);
        }
        catch (Exception ex)
        {
            // Only a failure clears the flag; a normal stop ends Start without throwing, so the
            // flag stays true.
            ProgramStatus.IsOfdServiceStarted = false;
            Log.Error(ex, "Ошибка запуска");
        }
    }
}
