/*
 * Declares access to license state, a number and an optional expiry.
 */
namespace App.Services.Ofd;

public interface ILicenseHolder
{
    bool HasLicense();
    string GetFnNumber();
    DateTime? GetActiveTo();
}
