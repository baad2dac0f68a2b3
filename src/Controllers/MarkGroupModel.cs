/*
 * Wraps one predefined item code group for the shared Marks view.
 */
using App.Services.PredefinedItemCodes;

namespace App.Controllers;

public class MarkGroupModel
{
    public required PredefinedItemCodeGroup Group { get; set; }
}
