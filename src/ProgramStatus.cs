namespace App;

/// <summary>
/// Service states shown on the status page.
/// </summary>
public static class ProgramStatus
{
    public static bool IsOfdServiceStarted { get; set; }

    public static bool IsOrchestratorStarted { get; set; }
}
