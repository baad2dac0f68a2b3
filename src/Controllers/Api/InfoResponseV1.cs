// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;

#pragma warning disable CA1707

/// <summary>
/// v1 device information; codesCheckTimeout is a string here, unlike the int in InfoResponse, and
/// there is no hypervisor block.
/// </summary>
public class InfoResponseV1
{
    public required string tspiotId { get; set; } // Идентификатор ТС
    public required string kktSerial { get; set; } // Серийный номер ККТ
    public required string fnSerial { get; set; } // Серийный номер ФН
    public required string kktInn { get; set; } // ИНН из настроек ККТ
    public required string codesCheckTimeout { get; set; } // Таймаут проверки КМ (в мс)
}
