/*
 * Form model for one barcode-to-group record; its annotations make Group and Gtin required and cap
 * Gtin at 13 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace App.Controllers.BarcodeGroups;

public class BarcodeGroupViewModel
{
    public int Id { get; set; }
        
    [Required(ErrorMessage = "Выберите группу")]
    [Display(Name = "Группа")]
    public BarcodeGroupCode Group { get; set; }
        
    [Required(ErrorMessage = "Укажите штрихкод")]
    [StringLength(13, ErrorMessage = "Штрихкод не должен превышать 13 символов")]
    [Display(Name = "Штрихкод")]
    public string Gtin { get; set; } = string.Empty;
}
