/*
 * Opens an invoice referenced from outside the module. Issued, paid or rejected invoices open in
 * an overview, and every other status opens in the editor. An unknown id opens nothing and returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting;

/// <summary>
/// Ouverture des factures depuis l'extérieur du module Accounting.
/// </summary>
public class InvoiceUiProvider : IEntityUiProvider
{
    /// <summary>
    /// The only entity type this provider answers for.
    /// </summary>
    public const string Invoice = "invoice";

    private readonly IInvoiceAppService _invoices;

    public IReadOnlyCollection<string> EntityTypes { get; } = [Invoice];

    public InvoiceUiProvider(IInvoiceAppService invoices) => _invoices = invoices;

    /// <summary>
    /// Returns "Invoice" whatever type string is passed in.
    /// </summary>
    public string JournalEntityNameOf(string entityType) => "Invoice";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var invoice = await _invoices.GetAsync(entity.Id);
        if (invoice is null)
            return null;

        // Only these three statuses take the overview; every other status falls through to the
        // editor below.
        switch (invoice.Status)
        {
            case InvoiceStatus.Issued:
            case InvoiceStatus.Paid:
            case InvoiceStatus.Rejected:
                var overview = (InvoiceOverviewViewModel)ApplicationServiceProvider.CreateInstance(typeof(InvoiceOverviewViewModel), new object[] { invoice });
                return await SlidingContentService.Instance.OpenSlidingContentAsync<InvoiceOverviewViewModel>(overview);
        }

        var editor = (AddEditInvoiceViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditInvoiceViewModel), new object[]
        {
            new InvoiceEditorContext(
                Invoice: invoice,
                Purchase: invoice.Direction == InvoiceDirection.Purchase)
        });
        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditInvoiceViewModel>(editor);
    }
}
