/*
 * Serves pages that map barcodes (Gtin) to group codes: a list filtered by Gtin substring and
 * ordered by Gtin, loaded 100 rows at a time, plus create, edit and delete forms and a bulk file
 * import. Each action opens its own database context from the injected storage, and the context is
 * disposed when the action ends. Index and Rows share GetItems and GetTotal, so the page and its
 * extra rows use the same filter and order. Create and Edit run the duplicate-Gtin check before
 * reading ModelState, so a duplicate shows up as a field error alongside the annotation errors.
 * Import passes the uploaded text to the injected importer and returns JSON with a status code.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Serilog;
using ILogger = Serilog.ILogger;

namespace App.Controllers.BarcodeGroups;

[ApiExplorerSettings(IgnoreApi = true)]
[Route("barcode-groups")]
public class BarcodeGroupsController : Controller
{
    private static readonly ILogger Log = Serilog.Log.ForContext<BarcodeGroupsController>();
    /// <summary>
    /// Number of rows in each batch returned by Index and Rows.
    /// </summary>
    private static readonly int PageSize = 100;
        
    private readonly App.Database.Storage _storage;
    private readonly BarcodesImporter _importer;

    public BarcodeGroupsController(App.Database.Storage storage, BarcodesImporter importer)
    {
        _storage = storage;
        _importer = importer;
    }

    [HttpGet]
    public async Task<IActionResult> Index(
        string? gtin)
    {
        await using var db = _storage.CreateContext();
            
        var items = await GetItems(db, gtin, 0);
        var total = await GetTotal(db, gtin);

        return View(new BarcodeGroupsListViewModel()
        {
            Items = items,
            Total = total,
            Filter = gtin
        });
    }

    private static async Task<int> GetTotal(App.Database.MainDbContext db, string? gtin)
    {
        // Uses the same filter as GetItems, so the total matches the rows that paging can reach; a
        // null gtin counts every row.
        return await db.BarcodeGroups
            .Where(x => gtin == null || x.Gtin.Contains(gtin))
            .CountAsync();
    }

    private static async Task<IReadOnlyList<BarcodeGroupViewModel>> GetItems(App.Database.MainDbContext db, string? gtin, int skipCount)
    {
        // Sorting by Gtin before Skip and Take keeps the batches stable between calls; for
        // example, skip 200 returns rows 201 to 300 in Gtin order.
        return await db.BarcodeGroups
            .Where(x => gtin == null || x.Gtin.Contains(gtin))
            .OrderBy(b => b.Gtin)
            .Select(b => ToViewModel(b))
            .Skip(skipCount)
            .Take(PageSize)
            .ToArrayAsync();
    }

    [HttpGet("rows")]
    public async Task<IActionResult> Rows(
        string? gtin,
        int skip = 0)
    {
        // A negative skip is clamped to 0 and returns the first batch.
        if (skip < 0)
            skip = 0;

        await using var db = _storage.CreateContext();
            
        var items = await GetItems(db, gtin, skip);
        var total = await GetTotal(db, gtin);
        // The caller gets the total matching count in a header, because the body is only the
        // rendered rows partial.
        Response.Headers["X-Total-Count"] = total.ToString();
        Response.Headers.CacheControl = "no-store";
        return PartialView("_BarcodeGroupRows", items);
    }

    [HttpGet("new")]
    public IActionResult Create()
    {
        ViewBag.GroupOptions = BarcodeGroupCodeExtensions.ToSelectList();
        return View(new BarcodeGroupViewModel());
    }

    [HttpPost("new")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(BarcodeGroupViewModel vm)
    {
        using var db = _storage.CreateContext();
            
        // On create vm.Id is 0 unless a value is posted, so any stored row with the same Gtin
        // counts as a duplicate.
        await ValidateGtinUniqueness(db, vm);
        if (!ModelState.IsValid)
        {
            ViewBag.GroupOptions = BarcodeGroupCodeExtensions.ToSelectList(vm.Group);
            return View(vm);
        }
        var entity = new App.Database.BarcodeGroup
        {
            Gtin = vm.Gtin,
            GroupId = (int)vm.Group
        };
        db.Add(entity);
        await db.SaveChangesAsync();
        return RedirectToAction(nameof(Index));
    }

    [HttpGet("edit/{id}")]
    public async Task<IActionResult> Edit(int id)
    {
        await using var db = _storage.CreateContext();
        var entity = await db.BarcodeGroups.FindAsync(id);
        if (entity is null) return NotFound();
        var vm = ToViewModel(entity);
        ViewBag.GroupOptions = BarcodeGroupCodeExtensions.ToSelectList(vm.Group);
        return View(vm);
    }

    [HttpPost("edit/{id}")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(int id, BarcodeGroupViewModel vm)
    {
        // A route id that differs from the posted Id is answered with 404, and nothing is saved.
        if (id != vm.Id) return NotFound();
        await using var db = _storage.CreateContext();
            
        await ValidateGtinUniqueness(db, vm);
        if (!ModelState.IsValid)
        {
            ViewBag.GroupOptions = BarcodeGroupCodeExtensions.ToSelectList(vm.Group);
            return View(vm);
        }
        // The row is loaded only after validation passes, so an invalid form never touches the
        // stored entity.
        var entity = await db.BarcodeGroups.FindAsync(id);
        if (entity is null) return NotFound();
            
        entity.Gtin = vm.Gtin;
        entity.GroupId = (int)vm.Group;

        try
        {
            await db.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            // If the row was deleted while the save was running, the result is 404; any other
            // concurrency failure is rethrown.
            var exists = await db.BarcodeGroups.AnyAsync(e => e.Id == id);
            if (!exists) return NotFound();
            throw;
        }
        return RedirectToAction(nameof(Index));
    }

    [HttpGet("delete/{id}")]
    public async Task<IActionResult> Delete(int id)
    {
        using var db = _storage.CreateContext();
            
        var entity = await db.BarcodeGroups.FirstOrDefaultAsync(b => b.Id == id);
        if (entity is null) return NotFound();
        var vm = ToViewModel(entity);
        return View(vm);
    }

    [HttpPost("delete/{id}")]
    [ActionName("Delete")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteConfirmed(int id)
    {
        await using var db = _storage.CreateContext();
            
        var entity = await db.BarcodeGroups.FindAsync(id);
        // A row that is already gone is treated as deleted, and the action still redirects to the
        // list.
        if (entity != null)
        {
            db.BarcodeGroups.Remove(entity);
            await db.SaveChangesAsync();
        }
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Excludes the row's own Id, so saving an edit without changing its Gtin does not report a
    /// conflict.
    /// </summary>
    private async Task ValidateGtinUniqueness(App.Database.MainDbContext db, BarcodeGroupViewModel vm)
    {
        var exists = await db.BarcodeGroups
            .AnyAsync(b => b.Gtin == vm.Gtin && b.Id != vm.Id);
        if (exists)
            ModelState.AddModelError(nameof(vm.Gtin), "Для введенного штрихкода уже указана группа");
    }
        
    private static BarcodeGroupViewModel ToViewModel(App.Database.BarcodeGroup entity)
    {
        return new BarcodeGroupViewModel
        {
            Id = entity.Id,
            Gtin = entity.Gtin,
            Group = (BarcodeGroupCode)entity.GroupId
        };
    }

    [HttpPost("import")]
    [ValidateAntiForgeryToken]
    [RequestSizeLimit(100 * 1024 * 1024)]
    public async Task<IActionResult> Import([FromForm] BarcodeGroupImportModel model, CancellationToken ct)
    {
        // A zero-length file gets a 400 with the first model-state error message, or a fixed
        // message when there are no model errors.
        if (!ModelState.IsValid || model.File.Length == 0)
        {
            var msg = ModelState.Values.SelectMany(v => v.Errors).FirstOrDefault()?.ErrorMessage
                      ?? "Файл не выбран или пуст";
            return BadRequest(new { message = msg });
        }

        try
        {
            await using var stream = model.File.OpenReadStream();
            // A byte order mark in the file decides the encoding; otherwise the text is read as
            // UTF-8.
            using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);

            // The import options come straight from the form, and the importer's returned count is
            // sent back as JSON.
            var count = await _importer.Import(reader, model.ClearDatabase, model.ReplaceExisting, ct);
            return Ok(new { count });
        }
        catch (OperationCanceledException)
        {
            // Cancellation of the request token ends with status 499 instead of being logged as a
            // failure.
            return StatusCode(StatusCodes.Status499ClientClosedRequest, new { message = "Импорт отменён" });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ошибка импорта");
            // Any other failure is logged, and its message is returned to the client with status
            // 500.
            return StatusCode(StatusCodes.Status500InternalServerError, new { message = ex.Message });
        }
    }
}
