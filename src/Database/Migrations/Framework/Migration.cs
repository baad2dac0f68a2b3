/*
 * One named migration step holding the raw SQL it runs.
 */
namespace App.Database.Migrations.Framework;

public class Migration
{
    public required string Name { get; set; }

    public required string Sql { get; set; }
}
