using System.Diagnostics;
using App.Database.Migrations;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace App.Database.Migrations.Framework;

public static class MigrationExtensions
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForContext(typeof(MigrationExtensions));

    public static async Task ExecuteMigrationsAsync(this DbContext db, IEnumerable<Migration> migrations, CancellationToken cancellationToken = default)
    {
        var currentVersion = db.GetDbVersion();

        var migrationNumber = 0;

        foreach (var migration in migrations)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A transaction is opened even for skipped steps; the continue disposes it
            // uncommitted.
            await using var tx = await db.Database.BeginTransactionAsync(cancellationToken);
            try
            {
                // Versions count from 1 in list order. With user_version 2 and three migrations,
                // the first two are skipped and only the third runs, then sets version 3.
                migrationNumber++;
                if (currentVersion >= migrationNumber)
                    continue;

                Log.Debug("Performing migration v{CurrentVersion} -> v{NewVersion}, {MigrationName}",
                    currentVersion, migrationNumber, migration.Name);

                var sw = Stopwatch.StartNew();
                cancellationToken.ThrowIfCancellationRequested();
                await db.Database.ExecuteSqlRawAsync(migration.Sql, cancellationToken);
                sw.Stop();

                Log.Debug("Migration v{NewVersion}, {MigrationName} sql executed in {ExecutionTimeMs} ms",
                    migrationNumber, migration.Name, sw.ElapsedMilliseconds);

                // The version is written inside the same transaction as the SQL, so both commit or
                // roll back together.
                db.SetDbVersion(migrationNumber);
                await db.SaveChangesAsync(cancellationToken);

                await tx.CommitAsync(cancellationToken);
            }
            catch
            {
                await tx.RollbackAsync(cancellationToken);
                throw;
            }
        }
    }

    public static void SetDbVersion(this DbContext connection, long version)
    {
        connection.Database.ExecuteSqlRaw($"PRAGMA user_version = {version};");
    }
    
    public static long GetDbVersion(this DbContext connection)
    {
        return connection.ExecuteScalar<long>("PRAGMA user_version;");
    }

    public static T? ExecuteScalar<T>(this DbContext context, string sql)
    {
        using var command = context.Database.GetDbConnection().CreateCommand();
        command.CommandText = sql;
        context.Database.OpenConnection();

        var result = command.ExecuteScalar();
        // The cast unboxes directly, so T must match the provider's returned type exactly; SQLite
        // yields user_version as a 64-bit integer, hence long in GetDbVersion.
        return (T?)result;
    }

    public static async Task<T?> ExecuteScalarAsync<T>(this DbContext context, string sql, CancellationToken cancellationToken = default)
    {
        await using var command = context.Database.GetDbConnection().CreateCommand();
        command.CommandText = sql;
        await context.Database.OpenConnectionAsync(cancellationToken);

        var result = await command.ExecuteScalarAsync(cancellationToken);
        return (T?)result;
    }
}
