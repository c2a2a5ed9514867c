/*
 * Suggests an expense account for a supplier by finding the account used most often on lines of
 * that supplier's received, non-cancelled invoices, in one read-only query against the injected
 * invoice repository.
 */
using System.Linq.Expressions;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

public class SupplierAccountingHistoryService : AppServiceBase, ISupplierAccountingHistoryService
{
    private readonly IRepository<Invoice, Guid> _invoices;

    public SupplierAccountingHistoryService(
        IRepository<Invoice, Guid> invoices,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _invoices = invoices;
    }

    public async Task<Guid?> MostFrequentExpenseAccountAsync(Guid supplierId)
    {
        var result = await _invoices.GetAll()
            .AsNoTracking()
            .Where(invoice => invoice.Direction == InvoiceDirection.Received
                              && invoice.SupplierId == supplierId
                              && invoice.Status != InvoiceStatus.Cancelled)
            .SelectMany(invoice => invoice.Lines)
            .Where(line => line.AccountId != null)
            .GroupBy(line => line.AccountId!.Value)
            .Select(group => new
            {
                AccountId = group.Key,
                Count = group.Count()
            })
            .OrderByDescending(group => group.Count)
            .FirstOrDefaultAsync();

        // Null when no matching line carries an account.
        return result?.AccountId;
    }
}
