/*
 * Holds the database path and builds a new MainDbContext on each call.
 */
namespace App.Database
{
    public class Storage(string dbPath)
    {
        public string DbPath { get; } = dbPath;

        public MainDbContext CreateContext()
        {
            return new MainDbContext(DbPath);
        }
    }
}
