using System.Collections.ObjectModel;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

public sealed partial class ProjectInvoicesSectionViewModel
{
    /// <summary>
    /// Applies the state filter and the search (number or supplier) to the loaded invoices, then
    /// shows the current page of what is left.
    /// </summary>
    private void Slice()
    {
        var search = SearchText?.Trim();
        var filtered = _all
            .Where(row => StateFilter?.Value is not { } isDraft || row.Dto.IsDraft == isDraft)
            .Where(row => string.IsNullOrEmpty(search)
                || row.Number.Contains(search, StringComparison.OrdinalIgnoreCase)
                || row.SupplierName.Contains(search, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
            CurrentPage = 1;

        Invoices = new ObservableCollection<ProjectInvoiceRow>(filtered.Skip(PageSkipCount).Take(PageSize));
        HasInvoices = Invoices.Count != 0;
        UpdatePagingTotals(filtered.Count, Invoices.Count);
    }
}
