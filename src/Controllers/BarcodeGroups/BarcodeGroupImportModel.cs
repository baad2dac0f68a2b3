/*
 * Form data for a barcode group import: an uploaded file, which validation requires, and two
 * option flags.
 */
using System.ComponentModel.DataAnnotations;

namespace App.Controllers.BarcodeGroups;

public class BarcodeGroupImportModel
{
    [Required(ErrorMessage = "Не указан файл для загрузки")]
    public IFormFile? File { get; set; }

    public bool ClearDatabase { get; set; }

    public bool ReplaceExisting { get; set; } = true;
}
