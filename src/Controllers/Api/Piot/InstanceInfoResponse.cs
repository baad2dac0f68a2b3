// ReSharper disable once CheckNamespace
namespace App.Controllers.Api.Piot;

/// <summary>
/// Instance information for the orchestrator; lowercase names are the wire format.
/// </summary>
public class InstanceInfoResponse
{
    public required string tspiotId { get; set; } // Идентификатор ТС
    public required string url { get; set; } // Адрес API ТС ПИоТ
}
