// ReSharper disable once CheckNamespace
namespace App.Controllers.Api;

/// <summary>
/// Hypervisor connection details. All fields are strings, including status and port.
/// </summary>
public class InfoResponseLm
{
    public required string version { get; set; } // version гипервизора
    public required string status { get; set; } // Статус активности 1/0
    public required string lastSync { get; set; } // lastSync (ISO 8601) врем. последней синхронизации
    public required string token { get; set; } // token - Токен доступа к АРМу СУ
    public required string expDate { get; set; } // expDate B (ISO 8601) CpoK дейотзия токена
    public required string ip { get; set; } // р IPv4"_IPv6 ЩКерес_а местонахождения АРИа СУ
    public required string port { get; set; } // port Порт доступа к АРМу СУ(Дефолтное значение 80)
    /// <summary>
    /// Login and pass stay empty when token is filled.
    /// </summary>
    public required string login { get; set; } // Йодоп. логин в продукт. АРМ (текущей версии). Пустой при заполнении поля token
    public required string pass { get; set; } // Иодоп. пароль в продукт. АРМ (текущей версии). Пустой при заполнении поля token
}
