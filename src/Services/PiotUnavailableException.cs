/*
 * Thrown when a checked code's catalogue type is PiotUnavailable.
 */
namespace App.Services;

public class PiotUnavailableException : Exception
{
    public PiotUnavailableException()
        : base("Не удалось получить ответ от ГИС МТ или ЛМ ЧЗ")
    {
    }
}
