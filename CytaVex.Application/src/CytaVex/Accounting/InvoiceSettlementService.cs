using CytaVex.Cashiers;
using CytaVex.Domain;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// Recomputes an invoice's status from the cashier rows linked to it —
/// settled once they cover its total, open otherwise — so the invoice list
/// reads right without anyone needing to touch the invoice itself whenever
/// a payment moves.
/// </summary>
public class InvoiceSettlementService : IInvoiceSettlementService
{
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IUnitOfWork _unitOfWork;

    public InvoiceSettlementService(
        IRepository<Invoice, Guid> invoices,
        IRepository<Cashier, Guid> cashiers,
        IUnitOfWork unitOfWork)
    {
        _invoices = invoices;
        _cashiers = cashiers;
        _unitOfWork = unitOfWork;
    }

    public async Task RefreshAsync(Guid invoiceId)
    {
        var invoice = await _invoices.GetAll()
            .Include(i => i.Lines)
            .FirstOrDefaultAsync(i => i.Id == invoiceId);
        // An unknown id is ignored rather than raised, so callers can refresh after a cashier
        // change without checking first.
        if (invoice is null) return;

        // Only open and settled invoices move between those two states; any other status is left
        // as it stands.
        if (invoice.Status is not (InvoiceStatus.Open or InvoiceStatus.Settled))
            return;

        // Only rows that reach the sum through the shared projection, so payments subtract and
        // stamp duty is left out of what counts as paid.
        var paid = await InvoiceSettlementMath.Rows(_cashiers.GetAll().AsNoTracking())
            .Where(r => r.InvoiceId == invoiceId)
            .SumAsync(r => (decimal?)r.Amount) ?? 0m;
        // A zero or negative total never counts as settled, even with nothing owed. For example, a
        // total of 1 000,00 with receipts of 600,00 and 400,00 net of stamp duty is settled; a
        // later payment of 100,00 reopens it.
        var newStatus = invoice.TotalInclTax > 0m && paid >= invoice.TotalInclTax
            ? InvoiceStatus.Settled
            : InvoiceStatus.Open;

        // Nothing is written when the status is unchanged, so a refresh with no effect saves
        // nothing.
        if (invoice.Status == newStatus) return;
        invoice.Status = newStatus;
        await _invoices.UpdateAsync(invoice);
        await _unitOfWork.SaveChangesAsync();
    }
}
