/*
 * Error body shared by all API versions. The three factories build fixed bodies for emergency
 * mode, an unavailable upstream and a missing license. In each, code equals the HTTP status the
 * controllers send, and details is empty.
 */
namespace App.Controllers.Api;

public class ErrorResponse
{
    public static ErrorResponse Emergency()
        => new ()
        {
            code = StatusCodes.Status203NonAuthoritative,
            message = "Аварийный режим",
            details = Array.Empty<string>()
        };

    public static ErrorResponse PiotUnavailable()
        => new ()
        {
            code = 514,
            message = "Не удалось получить ответ от ГИС МТ или ЛМ ЧЗ за 1500 мс",
            details = Array.Empty<string>()
        };

    public static ErrorResponse NoLicense()
        => new ()
        {
            code = StatusCodes.Status403Forbidden,
            message = "Отсутствует лицензия",
            details = Array.Empty<string>()
        };

    /// <summary>
    /// Init-only properties, so a body cannot be changed after construction.
    /// </summary>
    public required int code { get; init; }
    public required string message { get; init; }
    public required string[] details { get; init; }
}
