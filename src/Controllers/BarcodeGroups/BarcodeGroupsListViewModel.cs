/*
 * Data for the list page: the first batch of rows, the total matching count and the current Gtin
 * filter.
 */
using System.Collections.Generic;

namespace App.Controllers.BarcodeGroups;

public class BarcodeGroupsListViewModel
{
    public required int Total { get; init; }
    public required IReadOnlyCollection<BarcodeGroupViewModel> Items { get; init; } = [];
    public required string Filter { get; init; }
}
