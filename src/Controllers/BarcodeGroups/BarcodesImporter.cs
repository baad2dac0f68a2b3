/*
 * Imports GTIN-to-group mappings from CSV text into barcode_groups inside one transaction. Import
 * parses each line, skips unknown groups and non-digit GTINs, and passes batches of up to 1,000
 * lines to ProcessImportBatchAsync, which updates or inserts rows and saves. The commit comes only
 * after the last batch. A malformed line throws before that, so the import, including the optional
 * full delete, is rolled back. The returned count is rows inserted plus rows whose group was
 * replaced.
 */
using App.Database;
using App.Utils;
using Microsoft.EntityFrameworkCore;

namespace App.Controllers.BarcodeGroups;

#pragma warning disable CA1848

public class BarcodesImporter
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<BarcodesImporter>();
    private const int ImportBatchSize = 1_000;

    private readonly Storage _storage;

    public BarcodesImporter(Storage storage)
    {
        _storage = storage;
    }

    public async Task<int> Import(StreamReader reader, bool clearDatabase, bool replaceExisting, CancellationToken ct)
    {
        await using var db = _storage.CreateContext();

        await using var tx = await db.Database.BeginTransactionAsync(ct);

        if (clearDatabase)
        {
            await db.Database.ExecuteSqlRawAsync("DELETE FROM barcode_groups;", ct);
            await db.SaveChangesAsync(ct);
        }

        int total = 0;

        var batch = new List<LineToProcess>(ImportBatchSize);

        // lineNumber counts every line read, blank ones included, so logged and thrown line
        // numbers match the file.
        for (var lineNumber = 1; await reader.ReadLineAsync() is { } line; lineNumber++)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            if (!TryParse(line, lineNumber, out var parsedLine))
            {
                throw new ApplicationException(
                    $"Не удалось разобрать данные на {lineNumber} строке: некорректный формат");
            }

            // A group is known only if it is a defined BarcodeGroupCode value; other lines are
            // logged and dropped rather than treated as errors.
            if (parsedLine.IsUnknownGroup())
            {
                Log.Debug("ШК {Gtin} на строке {LineNumber} имеет неизвестную группу {GroupId}", parsedLine.Gtin, lineNumber,
                    parsedLine.GroupId);
                continue;
            }

            if (!BarcodeValidator.IsAllDigits(parsedLine.Gtin))
            {
                Log.Debug("ШК {Gtin} на строке {LineNumber} имеет некорректный формат, должен состоять только из цифр",
                    parsedLine.Gtin, lineNumber);
                continue;
            }

            batch.Add(parsedLine);

            // Flushing at exactly 1,000 lines keeps the GTIN list sent in each lookup query to at
            // most 1,000 entries.
            if (batch.Count == ImportBatchSize)
            {
                total += await ProcessImportBatchAsync(db, batch, replaceExisting, ct);
                batch.Clear();
            }
        }

        if (batch.Count > 0)
            total += await ProcessImportBatchAsync(db, batch, replaceExisting, ct);

        await tx.CommitAsync(ct);

        return total;
    }

    private record LineToProcess(string Gtin, int GroupId, int LineNumber)
    {
        public bool IsUnknownGroup() => !Enum.IsDefined((BarcodeGroupCode)GroupId);
    }

    /// <summary>
    /// Accepts "gtin,group" with fields trimmed and any extra fields ignored. The GTIN must be at
    /// most 13 characters and the group must parse as an int: " 4601234567890 , 7 " gives Gtin
    /// "4601234567890", GroupId 7. On failure, result is a placeholder only to satisfy the out
    /// parameter.
    /// </summary>
    private bool TryParse(
        string line,
        int lineNumber,
        out LineToProcess result)
    {
        string[] fields = line.Split(",", StringSplitOptions.TrimEntries);
        if (fields.Length < 2)
        {
            result = new LineToProcess("", 0, lineNumber);
            return false;
        }

        if (fields[0].Length > 13)
        {
            result = new LineToProcess("", 0, lineNumber);
            return false;
        }

        if (!int.TryParse(fields[1], out int groupId))
        {
            result = new LineToProcess("", 0, lineNumber);
            return false;
        }

        result = new(fields[0], groupId, lineNumber);
        return true;
    }

    private async Task<int> ProcessImportBatchAsync(
        MainDbContext db,
        IReadOnlyList<LineToProcess> lines,
        bool replaceExisting,
        CancellationToken ct)
    {
        int total = 0;

        IEnumerable<string> gtins = lines.Select(x => x.Gtin).ToArray();
        var existing = await db.BarcodeGroups.Where(x => gtins.Contains(x.Gtin))
            .ToArrayAsync(ct);

        // When a GTIN appears several times in the batch, its last line decides the group.
        foreach (var e in existing)
        {
            var last = lines.Last(x => x.Gtin == e.Gtin);
            if (last.GroupId != e.GroupId)
            {
                if (replaceExisting)
                {
                    Log.Debug("У ШК {Gtin} группа {OldGroupId} заменена на {NewGroupId} (строка {LineNumber})", e.Gtin,
                        e.GroupId, last.GroupId, last.LineNumber);
                    e.GroupId = last.GroupId;
                    total++;
                }
                else
                {
                    Log.Debug("У ШК {Gtin} группа {OldGroupId}, в файле группа {NewGroupId} (строка {LineNumber})", e.Gtin,
                        e.GroupId, last.GroupId, last.LineNumber);
                }
            }
        }

        // Lines for GTINs already in the table are dropped whether or not they were replaced, so
        // they are never inserted.
        lines = lines.Where(x => existing.All(e => e.Gtin != x.Gtin)).ToArray();

        // Duplicates among new GTINs collapse into one row that takes the last line's group. For
        // example, lines A,1 and A,2 insert one row with group 2 and add 1 to the count.
        var newGtins = lines
            .GroupBy(x => x.Gtin)
            .Select(x => new BarcodeGroup { Gtin = x.Key, GroupId = x.Last().GroupId })
            .ToArray();

        await db.BarcodeGroups.AddRangeAsync(newGtins, ct);
        await db.SaveChangesAsync(ct);

        return total + newGtins.Length;
    }
}
