namespace App.Services.PredefinedItemCodes;

/// <summary>
/// One catalogue page: its title and its entries in display order.
/// </summary>
public record PredefinedItemCodeGroup(string Name, IReadOnlyList<PredefinedItemCode> Code);
