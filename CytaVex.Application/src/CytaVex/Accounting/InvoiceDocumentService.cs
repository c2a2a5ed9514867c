/*
 * Loads one invoice with its lines, turns it into a print model whose amounts, dates and rates are
 * already formatted strings, and renders that model through the renderer. OpenAsync renders first
 * and then hands the result to the output. Whether the document reads as an invoice or a credit
 * note depends only on CreditNoteOfInvoiceId.
 */
using System.Globalization;

using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;

using Microsoft.EntityFrameworkCore;
using CytaVex.Cashiers;

namespace CytaVex.Accounting;

/// <summary>
/// Builds and renders an invoice as a print document. A credit note
/// uses the same format, carrying its own lines, so one builder serves
/// both. Amounts are shown with French thousand separators and two decimals.
/// </summary>
public class InvoiceDocumentService : AppServiceBase, IInvoiceDocumentService
{
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public InvoiceDocumentService(
        IRepository<Invoice, Guid> invoices,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _invoices = invoices;
        _renderer = renderer;
        _output = output;
    }

    public async Task<DocumentResult> OpenAsync(Guid invoiceId)
    {
        // The output gets the same result that is returned, so the caller can still use what was
        // opened.
        var document = await RenderAsync(invoiceId);
        await _output.OpenAsync(document);
        return document;
    }

    public async Task<DocumentResult> RenderAsync(Guid invoiceId)
    {
        // The lines must be included because both the line table and the VAT groups are built from
        // them. The read is untracked, and an unknown id throws instead of rendering an empty
        // document.
        var invoice = await _invoices.GetAll()
            .AsNoTracking()
            .Include(i => i.Lines)
            .FirstOrDefaultAsync(i => i.Id == invoiceId)
            ?? throw new AppException("Invoice not found.");

        // The VAT groups are built by rate, highest first, with each rate's line tax summed. For
        // example, lines at 19 with tax 19.00 and 9.50 and a line at 9 give a row "19" of 28.50,
        // then a row "9".
        var model = new InvoiceDocument
        {
            KindKey = invoice.CreditNoteOfInvoiceId is null ? "invoice_kind_invoice" : "invoice_kind_credit",
            Number = invoice.Number,
            Date = FrenchTypography.ShortDate(invoice.Date),
            DueDate = invoice.DueDate is { } due ? FrenchTypography.ShortDate(due) : null,
            ClientName = invoice.ClientName,
            ClientAddress = invoice.ClientAddress,
            ClientNif = invoice.ClientNif,
            ClientNis = invoice.ClientNis,
            ClientRc = invoice.ClientRegistreCommerce,
            Lines = invoice.Lines.Select(line => new InvoiceDocumentLine(
                line.Description,
                line.Quantity.ToString("N0", Money),
                line.UnitPrice.ToString("N2", Money),
                FrenchTypography.PercentCompact(line.VatRate),
                line.AmountExclTax.ToString("N2", Money))).ToList(),
            TotalExclTax = invoice.TotalExclTax.ToString("N2", Money),
            VatGroups = invoice.Lines.GroupBy(line => line.VatRate)
                .OrderByDescending(group => group.Key)
                .Select(group => new InvoiceVatGroup(
                    group.Key.ToString("0.##", Money),
                    group.Sum(line => line.TaxAmount).ToString("N2", Money))).ToList(),
            TotalInclTax = invoice.TotalInclTax.ToString("N2", Money),
            Notes = invoice.Notes,
        };

        // The model is rendered with the "invoice" template in French, and the invoice number is
        // part of the file name.
        return await _renderer.RenderAsync("invoice", model, Language.French, $"facture-{invoice.Number}");
    }

    /// <summary>The printed documents' numbers: French thousands, two decimals.</summary>
    private static readonly CultureInfo Money = FrenchTypography.French;
}
