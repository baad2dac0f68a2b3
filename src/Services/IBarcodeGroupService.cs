/*
 * Declares a lookup that maps a GTIN string to integer group codes.
 */
namespace App.Services;

public interface IBarcodeGroupService
{

    IReadOnlyList<int> GetGroupFor(string gtin);
}
