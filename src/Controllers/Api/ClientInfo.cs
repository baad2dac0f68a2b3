using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;


#pragma warning disable CA1707

/// <summary>
/// Client description sent with every check request; the lowercase names are the wire format.
/// </summary>
public class ClientInfo
{
    [Required] public required string name { get; set; } // Имя информационной системы. Не должно содержать типовых наименований ПО (опер. фин.), можно указать ссылку на интернет-ресурс
    [Required] public required string version { get; set; } // Версия информационной системы
    [Required] public required string id { get; set; } // Идентификатор кассы/автономного устройства (рекомендуется идентификатор зарегистрированной ККТ, с которой будет осуществляться передача маркированных товаров)
    [Required] public required string token { get; set; } // Токен для возможности ограничения доступа к сервису
    public string? lastkey { get; set; } // Последний использованный ключ для сравнения образца. ГГГГ-ММ (Год-Месяц)
    public int? tz { get; set; } // Часовой пояс устройства - указывается смещение часового пояса в минутах. Не используется для проверки кода маркировки.
}
