/*
 * Ordered main-database migrations. Each SQL text is loaded by file name through ResourceHelper,
 * and its list position becomes its version number.
 */
using App.Database.Migrations.Framework;
using App.Utils;

namespace App.Database.Migrations;

public static class DbMigrations
{
    public static IReadOnlyCollection<Migration> Main => new[]
    {
        M("0001.sql"),
    };

    private static Migration M(string sqlFileName) => new()
    {
        Name = sqlFileName,
        Sql = ResourceHelper.GetResource(typeof(DbMigrations), sqlFileName),
    };
}
