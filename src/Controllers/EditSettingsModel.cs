/*
 * Form model for the settings page. HomeController fills it from stored settings and writes it
 * back. The three text fields are required, and StoreDocuments is stored inverted as DontStore.
 */
using System.ComponentModel.DataAnnotations;

namespace App.Controllers;

public class EditSettingsModel
{
    [Required(ErrorMessage = "Не указан идентификатор ТС ПИоТ")]
    [Display(Name = "ТС ПИоТ ID")]
    public required string TspiotId { get; set; }

    [Required(ErrorMessage = "Не указан ЗН ККТ")]
    [Display(Name = "ЗН ККТ")]
    public required string KktSerial { get; set; }

    [Required(ErrorMessage = "Не указан ИНН ККТ")]
    [Display(Name = "ИНН ККТ")]
    public required string KktInn { get; set; }

    [Display(Name = "Сохранять документы в ОФД")]
    public required bool StoreDocuments { get; set; }
}
