using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;

#pragma warning disable CA1707

/// <summary>
/// Codes arrive as Base64 strings; both fields must be present or model validation returns 400.
/// </summary>
public class CodesRequestV1
{
    [Required] public required IReadOnlyList<string> codes { get; set; } // Массив с Кодами маркировки (QR или datamatrix) в Base64
    [Required] public required ClientInfo client_info { get; set; } // Данные фронт сервиса, проверяющего Код маркировки
}
