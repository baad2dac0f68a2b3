/*
 * Database row linking a GTIN string to a numeric group id.
 */
namespace App.Database;

public class BarcodeGroup
{
    public int Id { get; set; }

    public int GroupId { get; set; }

    public string Gtin { get; set; } = string.Empty;
}
