/*
 * Plans and pays out the tranches of an approved credit file tied to an apartment sale. Saving a
 * plan keeps disbursed tranches, replaces the pending ones, and requires the total to equal the
 * approved amount. Disbursing a tranche turns the received amount into incoming cashier entries:
 * each selected schedule that the money fully covers gets its own entry and is marked paid, and
 * any leftover goes to one entry with no schedule. Cancelling reverses this through the stored
 * disbursement lines by flagging the cashier rows as removed, unposting them and reopening the
 * schedules. Schedule amounts come from the apartment's size times price and each schedule's
 * percentage, and each method ends with a single SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;

using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Chantier;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Projects;

namespace CytaVex.Financing;

public class CreditDisbursementService(
    IRepository<CreditFile, Guid> files,
    IRepository<CreditTranche, Guid> tranches,
    IRepository<CreditDisbursementLine, Guid> lines,
    IRepository<ScheduleApartment, Guid> schedules,
    IRepository<Apartment, Guid> apartments,
    IRepository<ConstructionMilestone, Guid> milestones,
    ICashierAppService cashiers,
    IRepository<Cashier, Guid> cashierRows,
    ICashierPostingService posting,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), ICreditDisbursementService
{
    readonly IRepository<CreditFile, Guid> _files = files;
    readonly IRepository<CreditTranche, Guid> _tranches = tranches;
    readonly IRepository<CreditDisbursementLine, Guid> _lines = lines;
    readonly IRepository<ScheduleApartment, Guid> _schedules = schedules;
    readonly IRepository<Apartment, Guid> _apartments = apartments;
    readonly IRepository<ConstructionMilestone, Guid> _milestones = milestones;
    readonly ICashierAppService _cashiers = cashiers;
    /// <summary>
    /// Raw cashier rows are read only when cancelling; new entries are created through _cashiers.
    /// </summary>
    readonly IRepository<Cashier, Guid> _cashierRows = cashierRows;
    readonly ICashierPostingService _posting = posting;
    readonly IUnitOfWork _unitOfWork = unitOfWork;

    public async Task<TranchePlanDto> GetPlanAsync(Guid fileId)
    {
        var file = await LoadFileAsync(fileId);
        var tranches = await _tranches.GetAll()
            .AsNoTracking()
            .Where(tranche => tranche.CreditFileId == fileId)
            .OrderBy(tranche => tranche.Order)
            .ToListAsync();

        return await MapPlanAsync(file, tranches);
    }

    public async Task<TranchePlanDto> SavePlanAsync(Guid fileId, List<SaveTrancheDto> tranches)
    {
        var file = await LoadFileAsync(fileId);
        // A file with no ApprovedAmount cannot be planned, whatever its status; the bound value
        // drives the sum check below.
        if (file.ApprovedAmount is not { } approved)
            throw new AppException("CreditFileNotApproved");

        var existing = await _tranches.GetAll()
            .Where(tranche => tranche.CreditFileId == fileId)
            .OrderBy(tranche => tranche.Order)
            .ToListAsync();

        // Disbursed tranches are kept as they are. Proposed tranches with a blank label or a
        // non-positive amount are dropped silently rather than rejected.
        var disbursed = existing.Where(tranche => tranche.IsDisbursed).ToList();
        var planned = tranches
            .Where(tranche => !string.IsNullOrWhiteSpace(tranche.Label) && tranche.Amount > 0)
            .ToList();

        // Exact decimal equality with no tolerance. With 100000 approved and 30000 disbursed,
        // proposals of 50000 and 20000 pass, but 50000 and 10000 throw.
        if (disbursed.Sum(tranche => tranche.Amount) + planned.Sum(tranche => tranche.Amount) != approved)
            throw new AppException("CreditPlanMustEqualApproved");

        // Pending tranches are deleted and reinserted with fresh Ids, so a pending tranche's Id
        // changes on every save.
        foreach (var tranche in existing.Where(tranche => !tranche.IsDisbursed))
            await _tranches.DeleteAsync(tranche);

        // Numbering continues after the highest disbursed order. If orders 1 and 2 are disbursed,
        // new tranches get 3, 4 and so on; with none disbursed they start at 1.
        var order = disbursed.Count == 0 ? 0 : disbursed.Max(tranche => tranche.Order);
        foreach (var proposed in planned)
            await _tranches.InsertAsync(new CreditTranche
            {
                Id = Guid.NewGuid(),
                CompanyId = file.CompanyId,
                CreditFileId = fileId,
                Order = ++order,
                Label = proposed.Label.Trim(),
                Amount = proposed.Amount,
                MilestoneId = proposed.MilestoneId
            });

        await _unitOfWork.SaveChangesAsync();
        // Re-reads the saved rows so the returned plan reflects what was stored.
        return await GetPlanAsync(fileId);
    }

    public async Task<List<ScheduleTargetDto>> GetScheduleTargetsAsync(Guid fileId)
    {
        var file = await LoadFileAsync(fileId);
        return await ScheduleTargetsAsync(file);
    }

    public async Task<DisbursementResultDto> DisburseAsync(
        Guid trancheId, DateTime date, decimal receivedAmount, List<Guid> scheduleIds)
    {
        // Rejected before any lookup, so a zero or negative amount never touches the database.
        if (receivedAmount <= 0)
            throw new AppException("DisbursementNeedsAmount");

        var tranche = await LoadTrancheAsync(trancheId);
        if (tranche.IsDisbursed)
            throw new AppException("TrancheAlreadyDisbursed");

        var file = await LoadFileAsync(tranche.CreditFileId);
        if (file.Status != CreditFileStatus.Approved)
            throw new AppException("CreditFileNotApproved");

        // Other credit files can share the sale's ScheduleApartment rows,
        // so the sale guard has to read across files.
        if (await _files.GetAll().AsNoTracking().AnyAsync(candidate =>
                candidate.ApartmentId == file.ApartmentId && candidate.Id != file.Id &&
                candidate.Status == CreditFileStatus.Disbursed))
            throw new AppException("CreditFileSaleAlreadyDisbursed");

        // Ids with no matching row are ignored, and duplicate Ids collapse into one row. An empty
        // list sends the whole amount to the excess entry.
        var schedules = await _schedules.GetAll().Where(schedule => scheduleIds.Contains(schedule.Id)).ToListAsync();
        if (schedules.Any(schedule => schedule.ApartmentId != file.ApartmentId))
            throw new AppException("DisbursementScheduleWrongSale");
        if (schedules.Any(schedule => schedule.PaymentStatus == PaymentStatus.Paid))
            throw new AppException("DisbursementScheduleAlreadyPaid");

        var amounts = await ScheduleAmountsAsync(file, schedules);

        decimal remaining = receivedAmount, settled = 0, shortfall = 0;
        // Walk the selected schedules in order of amount.
        foreach (var schedule in schedules.OrderBy(schedule => amounts[schedule.Id]))
        {
            // Because schedules are sorted ascending and remaining only shrinks, once one schedule
            // does not fit, none after it fits either. With 25000 received and schedules of 10000,
            // 12000 and 15000, the first two are settled (22000), 15000 becomes shortfall and 3000
            // is excess.
            var amount = amounts[schedule.Id];
            // A schedule is never partly paid. It stays unpaid and its full amount counts toward
            // the shortfall.
            if (remaining < amount)
            {
                shortfall += amount;
                continue;
            }

            // Each settled schedule gets its own incoming entry for the file's client, dated by
            // the date part only.
            var cashier = await _cashiers.CreateAsync(new CreateCashierDto
            {
                CashierType = CashierType.Incoming,
                TransactionType = TransactionType.Traite,
                Date = date.Date,
                Amount = amount,
                EntityType = CashierEntityType.Client,
                EntityId = file.ClientId,
                Comment = $"Déblocage crédit {file.Number} — {tranche.Label} — échéance {FrenchTypography.PercentCompact((decimal)schedule.Percentage)}"
            });

            // The cashier link is what CancelDisbursementAsync later clears when it reopens the
            // schedule.
            schedule.PaymentStatus = PaymentStatus.Paid;
            schedule.CashierId = cashier.Id;

            // These lines are the only record that ties the tranche to its cashier entries and
            // schedules, and cancelling walks them.
            await _lines.InsertAsync(new CreditDisbursementLine
            {
                Id = Guid.NewGuid(),
                CompanyId = file.CompanyId,
                TrancheId = tranche.Id,
                CashierId = cashier.Id,
                ScheduleApartmentId = schedule.Id,
                Amount = amount
            });

            remaining -= amount;
            settled += amount;
        }

        // Money left after the schedules is posted as one entry with no schedule, and the same
        // figure is stored as the tranche's ExcessAmount.
        if (remaining > 0)
        {
            var cashier = await _cashiers.CreateAsync(new CreateCashierDto
            {
                CashierType = CashierType.Incoming,
                TransactionType = TransactionType.Traite,
                Date = date.Date,
                Amount = remaining,
                EntityType = CashierEntityType.Client,
                EntityId = file.ClientId,
                Comment = $"Déblocage crédit {file.Number} — {tranche.Label}"
            });

            await _lines.InsertAsync(new CreditDisbursementLine
            {
                Id = Guid.NewGuid(),
                CompanyId = file.CompanyId,
                TrancheId = tranche.Id,
                CashierId = cashier.Id,
                ScheduleApartmentId = null,
                Amount = remaining
            });
        }

        tranche.DisbursedAt = date.Date;
        tranche.ReceivedAmount = receivedAmount;
        tranche.ExcessAmount = remaining;

        // The current tranche is excluded because its DisbursedAt change is not saved yet, and
        // this untracked query still reads its old null value from the database.
        var fileDisbursed = !await _tranches.GetAll().AsNoTracking()
            .AnyAsync(candidate => candidate.CreditFileId == file.Id && candidate.Id != tranche.Id && candidate.DisbursedAt == null);
        if (fileDisbursed)
        {
            file.Status = CreditFileStatus.Disbursed;
            file.DisbursedAt = date.Date;
        }

        await _unitOfWork.SaveChangesAsync();
        // Received always equals Settled plus Excess. Shortfall is the value of the selected
        // schedules left unpaid and is not part of the received money.
        return new DisbursementResultDto
        {
            Received = receivedAmount,
            Settled = settled,
            Excess = remaining,
            Shortfall = shortfall,
            FileDisbursed = fileDisbursed
        };
    }

    public async Task CancelDisbursementAsync(Guid trancheId)
    {
        var tranche = await LoadTrancheAsync(trancheId);
        if (!tranche.IsDisbursed)
            throw new AppException("TrancheNotDisbursed");

        var file = await LoadFileAsync(tranche.CreditFileId);
        // Each line, whether tied to a schedule or holding the excess, is undone and then deleted.
        var created = await _lines.GetAll().Where(line => line.TrancheId == trancheId).ToListAsync();
        foreach (var line in created)
        {
            // The cashier rows these lines point at must go too, or they keep
            // posting the bank amounts after the disbursement is "cancelled".
            var cashier = await _cashierRows.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == line.CashierId);
            // If the cashier row is missing, it is skipped without error, but the schedule is
            // still reopened and the line is still deleted.
            if (cashier is not null)
            {
                // The row is only flagged as removed, and unposting withdraws its bank amounts.
                cashier.IsRemoved = true;
                await _posting.UnpostAsync(line.CashierId);
            }

            if (line.ScheduleApartmentId is { } scheduleId)
            {
                var schedule = await _schedules.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == scheduleId);
                if (schedule is not null)
                {
                    // The schedule becomes payable again and can be selected in a later
                    // disbursement.
                    schedule.PaymentStatus = PaymentStatus.NotPaid;
                    schedule.CashierId = null;
                }
            }

            await _lines.DeleteAsync(line);
        }

        // Uses the server's local clock, unlike the caller-supplied dates used when disbursing.
        tranche.LastCancelledAt = DateTime.Now;
        tranche.DisbursedAt = null;
        tranche.ReceivedAmount = null;
        tranche.ExcessAmount = 0;

        // Only a Disbursed file drops back to Approved; any other status is left unchanged.
        if (file.Status == CreditFileStatus.Disbursed)
        {
            file.Status = CreditFileStatus.Approved;
            file.DisbursedAt = null;
        }

        await _unitOfWork.SaveChangesAsync();
    }

    async Task<TranchePlanDto> MapPlanAsync(CreditFile file, List<CreditTranche> tranches)
    {
        // Milestones are fetched in one query and keyed by Id. A tranche whose milestone is not
        // found gets no name and is not marked as awaiting.
        var milestoneIds = tranches.Where(tranche => tranche.MilestoneId is not null)
            .Select(tranche => tranche.MilestoneId!.Value)
            .Distinct()
            .ToList();
        var milestones = await _milestones.GetAll().AsNoTracking()
            .Where(milestone => milestoneIds.Contains(milestone.Id))
            .ToDictionaryAsync(milestone => milestone.Id);

        var items = tranches.Select(tranche =>
        {
            var milestone = tranche.MilestoneId is { } milestoneId ? milestones.GetValueOrDefault(milestoneId) : null;
            return new CreditTrancheDto
            {
                Id = tranche.Id,
                Order = tranche.Order,
                Label = tranche.Label,
                Amount = tranche.Amount,
                MilestoneId = tranche.MilestoneId,
                MilestoneName = milestone?.Name,
                IsAwaitingMilestone = milestone is not null && !milestone.IsReached,
                IsDisbursed = tranche.IsDisbursed,
                DisbursedAt = tranche.DisbursedAt,
                ReceivedAmount = tranche.ReceivedAmount,
                ExcessAmount = tranche.ExcessAmount,
                LastCancelledAt = tranche.LastCancelledAt
            };
        }).ToList();

        // Uses amounts actually received, not planned amounts, so excess money also lowers the
        // remaining figure. With 100000 approved and 60000 plus 45000 received, the result is
        // clamped to 0 instead of -5000.
        var disbursed = tranches.Where(tranche => tranche.IsDisbursed).Sum(tranche => tranche.ReceivedAmount ?? 0);
        return new TranchePlanDto
        {
            Tranches = items,
            ApprovedAmount = file.ApprovedAmount ?? 0,
            PlannedTotal = tranches.Sum(tranche => tranche.Amount),
            RemainingToDisburse = Math.Max(0, (file.ApprovedAmount ?? 0) - disbursed)
        };
    }

    async Task<List<ScheduleTargetDto>> ScheduleTargetsAsync(CreditFile file)
    {
        // Only the latest schedule rows for this file's apartment and client are offered, ordered
        // by creation time.
        var schedules = await _schedules.GetAll().AsNoTracking()
            .Where(schedule => schedule.ApartmentId == file.ApartmentId && schedule.ClientId == file.ClientId && schedule.IsLatestSchedule)
            .ToListAsync();

        var amounts = await ScheduleAmountsAsync(file, schedules);
        return schedules.OrderBy(schedule => schedule.CreationTime).Select(schedule => new ScheduleTargetDto
        {
            Id = schedule.Id,
            Percentage = schedule.Percentage,
            Amount = amounts[schedule.Id],
            IsPaid = schedule.PaymentStatus == PaymentStatus.Paid,
            IsAwaitingMilestone = schedule.IsAwaitingMilestone
        }).ToList();
    }

    // The schedule rows are percentages; the amount is the apartment's sale price.
    async Task<Dictionary<Guid, decimal>> ScheduleAmountsAsync(CreditFile file, List<ScheduleApartment> schedules)
    {
        // A missing apartment is reported with the same error as a missing credit file.
        var apartment = await _apartments.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == file.ApartmentId)
            ?? throw new AppException("CreditFileNotFound");

        // Size 80 at price 1500 gives a total of 120000, so a 15% schedule comes to 18000.00.
        // Results are rounded to 2 decimals away from zero: 50% of 1000.01 is 500.005, which
        // becomes 500.01.
        var total = (decimal)apartment.Size * apartment.Price;
        return schedules.ToDictionary(
            schedule => schedule.Id,
            schedule => Math.Round(total * (decimal)schedule.Percentage / 100m, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Both loaders throw a named AppException when the row is absent instead of returning null.
    /// </summary>
    async Task<CreditFile> LoadFileAsync(Guid id) =>
        await _files.FirstOrDefaultAsync(file => file.Id == id) ?? throw new AppException("CreditFileNotFound");

    async Task<CreditTranche> LoadTrancheAsync(Guid id) =>
        await _tranches.FirstOrDefaultAsync(tranche => tranche.Id == id) ?? throw new AppException("TrancheNotFound");
}
