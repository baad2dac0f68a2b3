/*
 * Entity Framework context over a SQLite file at the given path that exposes barcode groups.
 * Tables and columns map with snake_case names. SqliteConnectionStringBuilder formats the path
 * into a connection string.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace App.Database;

public class MainDbContext : DbContext
{
    public DbSet<BarcodeGroup> BarcodeGroups => Set<BarcodeGroup>();

    public MainDbContext(string filePath)
        : base(new DbContextOptionsBuilder()
            .UseSqlite(GetConnectionString(filePath))
            .UseSnakeCaseNamingConvention()
            .Options)
    {
    }

    private static string GetConnectionString(string filePath)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = filePath
        };
        return builder.ToString();
    }
}
