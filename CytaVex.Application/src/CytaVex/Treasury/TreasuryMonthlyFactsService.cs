/*
 * Builds one month's treasury summary as a list of keyed facts with French text. Each fact is its
 * own read-only query: won deals closed in the month, cash income and expense totals, clients
 * whose pending payments slipped past 60 days late, and the largest supplier balance due within 45
 * days after the month. The supplier name is fetched only once such a due is found. The Sales,
 * Overdue and NextDue facts are added only when something matched, while Collected and Disbursed
 * are always added, even at zero.
 */
using CytaVex.Crm;
using CytaVex.Cashiers;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Projects;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;
using CytaVex.Suppliers;

namespace CytaVex.Treasury;

public class TreasuryMonthlyFactsService(
    IRepository<Deal, Guid> deals,
    IRepository<Cashier, Guid> cashiers,
    IRepository<ScheduleApartment, Guid> schedules,
    IRepository<SupplierPaymentDue, Guid> dues,
    IRepository<Supplier, Guid> suppliers,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), ITreasuryMonthlyFactsService
{
    private readonly IRepository<Deal, Guid> _deals = deals;
    private readonly IRepository<Cashier, Guid> _cashiers = cashiers;
    private readonly IRepository<ScheduleApartment, Guid> _schedules = schedules;
    private readonly IRepository<SupplierPaymentDue, Guid> _dues = dues;
    private readonly IRepository<Supplier, Guid> _suppliers = suppliers;

    /// <summary>
    /// The month must be 1 to 12, otherwise the DateTime constructor throws
    /// ArgumentOutOfRangeException before any query runs.
    /// </summary>
    public async Task<TreasuryMonthlyFactsDto> FactsAsync(int year, int month)
    {
        var start = new DateTime(year, month, 1);
        // The end is midnight on the month's last day; timestamp filters with a time of day compare
        // against the next month's start instead so that day's later entries are kept.
        var end = start.AddMonths(1).AddDays(-1);
        // Exclusive upper bound for the deal and cashier filters, so entries at any time on the
        // month's last day still fall inside.
        var next = start.AddMonths(1);
        var dto = new TreasuryMonthlyFactsDto { Year = year, Month = month };

        // A deal with a null Amount still counts toward the number of sales but adds 0 to the
        // total.
        var deals = await _deals.GetAll().AsNoTracking()
            .Where(deal => deal.Stage == DealStage.Won && deal.ClosedAt != null && deal.ClosedAt >= start && deal.ClosedAt < next)
            .ToListAsync();
        if (deals.Count > 0)
            dto.Facts.Add(new MonthlyFactDto { Key = "Sales", Amount = deals.Sum(deal => deal.Amount ?? 0), Text = $"{deals.Count} {(deals.Count > 1 ? "ventes signées" : "vente signée")} pour {Amount(deals.Sum(deal => deal.Amount ?? 0))}", SourceLabelKey = "Deals" });

        // Removed cashier entries are excluded, and a null Amount sums as 0, so a month with no
        // income yields a Collected fact of 0.
        var collected = await _cashiers.GetAll().AsNoTracking()
            .Where(cashier => !cashier.IsRemoved && cashier.TransactionType == TransactionType.Income && cashier.Date >= start && cashier.Date < next)
            .SumAsync(cashier => cashier.Amount ?? 0);
        dto.Facts.Add(new MonthlyFactDto { Key = "Collected", Amount = collected, Text = $"{Amount(collected)} encaissés", SourceLabelKey = "Cashier" });

        var disbursed = await _cashiers.GetAll().AsNoTracking()
            .Where(cashier => !cashier.IsRemoved && cashier.TransactionType == TransactionType.Expense && cashier.Date >= start && cashier.Date < next)
            .SumAsync(cashier => cashier.Amount ?? 0);
        dto.Facts.Add(new MonthlyFactDto { Key = "Disbursed", Amount = disbursed, Text = $"{Amount(disbursed)} décaissés", SourceLabelKey = "Cashier" });

        // Shifting both bounds back 60 days selects only the latest schedules whose pending date
        // becomes 60 days old during this month. Distinct then counts each client once, however
        // many unpaid apartments they have.
        var overdue = await _schedules.GetAll().AsNoTracking()
            .Where(schedule => schedule.IsLatestSchedule && schedule.PaymentStatus != PaymentStatus.Paid && schedule.ClientId != null && schedule.PendingPaymentDate != null && schedule.PendingPaymentDate >= start.AddDays(-60) && schedule.PendingPaymentDate <= end.AddDays(-60))
            .Select(schedule => schedule.ClientId!.Value)
            .Distinct()
            .CountAsync();
        if (overdue > 0)
            dto.Facts.Add(new MonthlyFactDto { Key = "Overdue", Amount = overdue, Text = $"{overdue} {(overdue > 1 ? "clients passés" : "client passé")} en retard de plus de 60 jours", SourceLabelKey = "Ledger" });

        // Only partly unpaid dues falling strictly after the month's end and up to 45 days later
        // are considered. The remaining amount orders them, so Amount 1000 with PaidAmount 400
        // ranks as 600.
        var heavy = await _dues.GetAll().AsNoTracking()
            .Where(due => due.PaidAmount < due.Amount && due.DueDate > end && due.DueDate <= end.AddDays(45))
            .OrderByDescending(due => due.Amount - due.PaidAmount)
            .FirstOrDefaultAsync();
        if (heavy != null)
        {
            // A missing supplier leaves the name null, and the text then omits the parenthesised
            // name.
            var supplier = await _suppliers.GetAll().AsNoTracking()
                .Where(candidate => candidate.Id == heavy.SupplierId)
                .Select(candidate => candidate.CompanyName)
                .FirstOrDefaultAsync();
            dto.Facts.Add(new MonthlyFactDto { Key = "NextDue", Amount = heavy.Amount - heavy.PaidAmount, Text = $"point d'attention : échéance fournisseur de {Amount(heavy.Amount - heavy.PaidAmount)} le {heavy.DueDate:dd/MM/yyyy}{(supplier == null ? string.Empty : $" ({supplier})")}", SourceLabelKey = "SupplierDues" });
        }

        return dto;
    }

    /// <summary>
    /// Shared by every fact text so all amounts use the current currency format with French
    /// typography.
    /// </summary>
    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
