/*
 * Changes the status of a cheque receipt and produces summary figures over cheque receipts.
 * SetStatusAsync loads a non-removed cheque cashier, stores the new status, then unposts or
 * reposts the receipt through the posting service when the status enters or leaves Rejected. The
 * two summary methods read untracked rows and aggregate them in memory, counting a missing amount
 * as zero.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;

namespace CytaVex.Cashiers;

/// <summary>
/// Portfolio-level operations over payment cheques.
/// </summary>
public class ChequeService : AppServiceBase, IChequeService
{
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly ICashierPostingService _posting;
    private readonly IUnitOfWork _unitOfWork;

    public ChequeService(
        IRepository<Cashier, Guid> cashiers,
        ICashierPostingService posting,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _cashiers = cashiers;
        _posting = posting;
        _unitOfWork = unitOfWork;
    }

    public async Task SetStatusAsync(Guid cashierId, ChequeStatus status)
    {
        var cashier = await _cashiers.GetAll()
            .FirstOrDefaultAsync(c => c.Id == cashierId && !c.IsRemoved)
            ?? throw new AppException("Reçu introuvable.");
        if (cashier.CashierType != CashierType.Cheque)
        {
            throw new AppException("Ce règlement n'est pas un chèque.");
        }

        // A null status reads as the enum's default value, so setting that value on a cheque with
        // no status returns early without saving anything.
        var previous = cashier.ChequeStatus.GetValueOrDefault();
        if (previous == status)
        {
            return;
        }

        // The status is saved before posting is touched, so a failing post or unpost still leaves
        // the new status stored.
        cashier.ChequeStatus = status;
        await _cashiers.UpdateAsync(cashier);
        await _unitOfWork.SaveChangesAsync();

        // A rejected cheque stops posting; leaving the rejected status
        // posts the receipt again.
        if (status == ChequeStatus.Rejected)
        {
            await _posting.UnpostAsync(cashierId);
        }
        else if (previous == ChequeStatus.Rejected)
        {
            await _posting.PostAsync(cashierId);
        }
    }

    public async Task<OutstandingChequesDto> GetOutstandingAsync()
    {
        var rows = await _cashiers.GetAll().AsNoTracking()
            .Where(c => !c.IsRemoved && c.CashierType == CashierType.Cheque && c.ChequeStatus != null && c.ChequeStatus != ChequeStatus.Cleared)
            .Select(c => new { c.ChequeStatus, c.Amount })
            .ToListAsync();

        // Rejected cheques are counted as bounced, but their amounts are not summed anywhere;
        // cleared cheques and cheques with no status were already excluded by the query.
        return new OutstandingChequesDto
        {
            PendingCount = rows.Count(c => c.ChequeStatus != ChequeStatus.Rejected),
            PendingAmount = rows.Where(c => c.ChequeStatus != ChequeStatus.Rejected).Sum(c => c.Amount ?? 0m),
            BouncedCount = rows.Count(c => c.ChequeStatus == ChequeStatus.Rejected),
        };
    }

    public async Task<ChequePortfolioDto> GetPortfolioAsync(int reminderDays, DateTime? today = null)
    {
        var todayDate = (today ?? DateTime.Today).Date;
        // A negative reminderDays is clamped to zero, so the cutoff is never after today; with
        // today as day 10 and reminderDays 7, the cutoff is day 3, and a cheque dated day 3 counts
        // as overdue.
        var cutoff = todayDate.AddDays(-Math.Max(0, reminderDays));
        var rows = await _cashiers.GetAll().AsNoTracking()
            .Where(c => !c.IsRemoved && c.CashierType == CashierType.Cheque && c.ChequeStatus == ChequeStatus.Pending)
            .Select(c => new { c.Date, c.Amount })
            .ToListAsync();
        var overdue = rows.Where(c => c.Date.Date <= cutoff).ToList();

        return new ChequePortfolioDto
        {
            Count = rows.Count,
            Amount = rows.Sum(c => c.Amount ?? 0m),
            OverdueCount = overdue.Count,
            OverdueAmount = overdue.Sum(c => c.Amount ?? 0m),
            OldestDays = rows.Count == 0 ? 0 : (int)((todayDate - rows.Min(c => c.Date.Date)).TotalDays),
        };
    }
}
