// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;

#pragma warning disable CA1707

/// <summary>
/// Body of a code-check response, returned directly by v2 and v3.
/// </summary>
public class CodesResponse
{
    public required IReadOnlyList<CodesResponseInfo> codesResponse { get; set; }
}

#pragma warning disable CA1707

/// <summary>
/// One check result; codes stays empty when code is not 0.
/// </summary>
public class CodesResponseInfo
{
    public required int code { get; set; } // Код проверки в соответствии со справочником EpiotCodeStatus.xlsx
    public string? description { get; set; } // Описание требуется в дополнение к коду выхода. Текст будет переведён на русский язык. В данный момент не отсылается.
    public IReadOnlyList<CodeInfo>? codes { get; set; } // Объединение полей входящих в Код (проверки в ГИС МТ etc.) 1 – в случае одного КМ в запросе, N - в случае N КМ в запросе. Если code не равен 0, то массив будет пуст (отсутствовать). В случае code равного 100 в случае невозможности получить сведения по одному (не первому) Коду маркировки (проверки в ГИС МТ etc.), то поле КИ (CodeInfo.cis) будет присутствовать, а поля с подробностями будут пустыми.
    public required string reqId { get; set; } // reqId, который пришёл в запросе
    /// <summary>
    /// Echoed from the request so a client can match replies to its requests.
    /// </summary>
    public required long reqTimestamp { get; set; } // reqTimestamp, который пришёл в запросе
    public required bool isCheckedOffline { get; set; } // Была ли программа в автономном режиме на момент проверки
    public string? inst { get; set; } // INST архива ЧЗ, из которого получен ответ
    public string? version { get; set; } // Версия схемы архива ЧЗ, из которого получен ответ
}
