// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;

/// <summary>
/// Device information for v2 and v3; the timeout is an int in milliseconds.
/// </summary>
public class InfoResponse
{
    public required string tspiotId { get; set; } // Идентификатор ТС
    public required string kktSerial { get; set; } // Серийный номер ККТ
    public required string fnSerial { get; set; } // Серийный номер ФН
    public required string kktInn { get; set; } // ИНН из настроек ККТ
    public required int codesCheckTimeout { get; set; } // Таймаут проверки КМ (в мс)
    /// <summary>
    /// Hypervisor details are required, so the response cannot be built without them.
    /// </summary>
    public required InfoResponseLm lm { get; set; } // Данные о гипервизоре
    public required string version { get; set; } // version программы є.1
}
