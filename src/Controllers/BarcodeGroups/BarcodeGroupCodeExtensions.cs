/*
 * Turns BarcodeGroupCode values into display text and into select-list items for forms.
 * ToSelectList calls GetDisplayName for every enum value, so dropdown text and single labels share
 * one "number. name" format.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace App.Controllers.BarcodeGroups;

public static class BarcodeGroupCodeExtensions
{
    public static string GetDisplayName(this BarcodeGroupCode code)
    {
        var memInfo = typeof(BarcodeGroupCode).GetMember(code.ToString());
        var displayName = memInfo[0]
            .GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false)
            .Cast<System.ComponentModel.DataAnnotations.DisplayAttribute>()
            .FirstOrDefault()?.Name ?? code.ToString();
        // The name comes from the member's Display attribute and falls back to the member name.
        // For value 3 with no attribute, the text is "3. " followed by that member name.
        return $"{(int)code}. {displayName}";
    }

    public static List<SelectListItem> ToSelectList(BarcodeGroupCode? selected = null)
    {
        return Enum.GetValues<BarcodeGroupCode>()
            .Select(c => new SelectListItem
            {
                Value = ((int)c).ToString(),
                Text = GetDisplayName(c),
                Selected = selected == c
            })
            .ToList();
    }
}
