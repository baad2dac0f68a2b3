/*
 * Signals that no licence is held, with a fixed message.
 */
namespace App.Services;

public class NoLicenseException : Exception
{
    public NoLicenseException()
        : base("Отсутствует лицензия")
    {
    }
}
