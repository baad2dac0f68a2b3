namespace App;

public static class AppConstants
{
    /// <summary>
    /// HTTPS: the API and the pages.
    /// </summary>
    public const int MainPort = 51401;

    /// <summary>
    /// HTTP: the orchestrator endpoint.
    /// </summary>
    public const int OrchestratorPort = 51402;

    /// <summary>
    /// TCP: the OFD service the cash register sends its documents to.
    /// </summary>
    public const int OfdServicePort = 51403;

    /// <summary>
    /// Codes check timeout in ms, as the info responses report it.
    /// </summary>
    public const int CodesCheckTimeout = 1500;

    /// <summary>
    /// The folder of the database and the settings file, created when first asked for.
    /// </summary>
    public static string DataFolder => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "data")).FullName;

    public static string DbPath => Path.Combine(DataFolder, "app.db");
}
