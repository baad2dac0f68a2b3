// Stands in for the OFD vendor's server, which cannot be reached from here. It is a licence server
// that always refuses: both calls answer 403 with a short reason. Each request is logged, so a run
// shows what the program forwarded.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:51404");
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
var app = builder.Build();

app.MapPost("/api/v1/epiot/license", (CheckLicenseRq rq, ILogger<CheckLicenseRq> log) =>
{
    log.LogInformation("Запрос лицензии {RequestId}: идентификатор устройства {DeviceIdLength} байт",
        rq.RequestId, rq.DeviceId?.Length ?? 0);
    return Refuse();
});

app.MapPost("/api/v1/epiot/documents", (OfdDocumentRq rq, ILogger<OfdDocumentRq> log) =>
{
    log.LogInformation(
        "Документ {RequestId}: идентификатор устройства {DeviceIdLength} байт, заголовок {HeaderLength} байт, контейнер {ContainerLength} байт, DontStore {DontStore}",
        rq.RequestId, rq.DeviceId?.Length ?? 0, rq.Header?.Length ?? 0, rq.Container?.Length ?? 0, rq.DontStore);
    return Refuse();
});

app.Run();

static IResult Refuse() => Results.Text("Лицензия не выдана", statusCode: StatusCodes.Status403Forbidden);

record CheckLicenseRq(Guid RequestId, byte[]? DeviceId);

record OfdDocumentRq(Guid RequestId, byte[]? Header, byte[]? Container, byte[]? DeviceId, bool DontStore);
