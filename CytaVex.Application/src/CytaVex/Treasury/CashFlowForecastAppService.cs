/*
 * Builds a short-term treasury forecast by laying out time buckets from today, gathering dated
 * cash lines from seven sources and filing each line into a bucket. Inflows (client instalments
 * with and without dates, credit tranches and rents) carry positive amounts, and outflows
 * (supplier dues, validated commissions and loan annuities) are negated. Overdue lines are pulled
 * into the first bucket, and lines past the horizon are dropped. RollBalances then chains closing
 * balances from the cashier's opening balance, alongside a cautious scenario that pushes part of
 * the certain inflows later. The buckets must be built before any line is fetched, because each
 * source receives the last bucket's end date as its horizon.
 */
using System.Globalization;
using CytaVex.Carriers;
using CytaVex.Cashiers;
using CytaVex.Chantier;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Financing;
using CytaVex.Formatting;
using CytaVex.Purchases;
using CytaVex.Rentals;
using CytaVex.Sales;
using Microsoft.EntityFrameworkCore;
using CytaVex.Projects;
using PaymentStatusEnum = CytaVex.Projects.PaymentStatus;

namespace CytaVex.Treasury;

/// <summary>
/// Holds only the injected repositories and services, and nothing is cached between calls, so each
/// BuildAsync call re-reads every source and recomputes the forecast from scratch.
/// </summary>
public class CashFlowForecastAppService(
    IRepository<ScheduleApartment, Guid> apartmentSchedules,
    IRepository<SchedulePremise, Guid> premiseSchedules,
    IRepository<ScheduleParking, Guid> parkingSchedules,
    ISupplierDueAppService supplierDues,
    ICommissionAppService commissions,
    ICashierAppService cashier,
    IRepository<LeaseRent, Guid> rents,
    IRepository<Lease, Guid> leases,
    IRepository<ConstructionMilestone, Guid> milestones,
    IRepository<CreditTranche, Guid> tranches,
    IRepository<CreditFile, Guid> creditFiles,
    IRepository<Client, Guid> clients,
    ILoanService loans,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), ICashFlowForecastAppService
{
    private readonly IRepository<ScheduleApartment, Guid> _apartmentSchedules = apartmentSchedules;
    private readonly IRepository<SchedulePremise, Guid> _premiseSchedules = premiseSchedules;
    private readonly IRepository<ScheduleParking, Guid> _parkingSchedules = parkingSchedules;
    private readonly ISupplierDueAppService _supplierDues = supplierDues;
    private readonly ICommissionAppService _commissions = commissions;
    private readonly ICashierAppService _cashier = cashier;
    private readonly IRepository<LeaseRent, Guid> _rents = rents;
    private readonly IRepository<Lease, Guid> _leases = leases;
    private readonly IRepository<ConstructionMilestone, Guid> _milestones = milestones;
    private readonly IRepository<CreditTranche, Guid> _tranches = tranches;
    private readonly IRepository<CreditFile, Guid> _creditFiles = creditFiles;
    private readonly IRepository<Client, Guid> _clients = clients;
    private readonly ILoanService _loans = loans;

    /// <summary>
    /// Runs in a fixed order: buckets come first, because their last End is the horizon that cuts
    /// every source; then all lines are gathered; then Distribute fills Inflows and Outflows; only
    /// after that can RollBalances read each bucket's Net and Lines. Calling RollBalances before
    /// Distribute would chain balances over empty buckets.
    /// </summary>
    public async Task<CashFlowForecastDto> BuildAsync(CashFlowForecastRequestDto request)
    {
        var today = DateTime.Today;
        var buckets = BuildBuckets(today, request.Horizon);
        // For a weekly horizon this is the Sunday that closes the 13th week; for a monthly one, it
        // is the last day of the 6th month.
        var horizonEnd = buckets[^1].End;

        var lines = new List<CashFlowLineDto>();
        // Observed delays are computed only when the request asks for them; otherwise every dated
        // client line keeps its scheduled date.
        lines.AddRange(await ClientInstalmentsAsync(horizonEnd, request.ApplyObservedDelays));
        lines.AddRange(await SupplierDuesAsync(horizonEnd));
        lines.AddRange(await CommissionsAsync(horizonEnd));
        lines.AddRange(await RentsAsync(horizonEnd));
        lines.AddRange(await MilestoneInstalmentsAsync(horizonEnd));
        lines.AddRange(await CreditTranchesAsync(horizonEnd));
        // Annuités d'emprunts à venir.
        lines.AddRange((await _loans.GetUpcomingAsync(horizonEnd)).Select(i => new CashFlowLineDto
        {
            Date = i.Date,
            Amount = -i.Amount,
            Source = CashFlowSource.Loan,
            Label = i.Label,
            PartyName = i.BankName,
            EntityKind = "loan",
            EntityId = i.LoanId,
            IsOverdue = i.Date < today
        }));

        // The cashier's overall balance at this moment is the starting point for both the normal
        // and the cautious running balances.
        var forecast = new CashFlowForecastDto
        {
            OpeningBalance = await _cashier.GetOverAllBalance(),
            CalculatedAt = DateTime.Now,
            Horizon = request.Horizon,
            Buckets = buckets
        };

        Distribute(lines, buckets);
        RollBalances(forecast, buckets, request);

        // Totals are summed from the buckets after Distribute, so any line that found no bucket is
        // left out of them.
        forecast.TotalInflows = buckets.Sum(b => b.Inflows);
        forecast.TotalOutflows = buckets.Sum(b => b.Outflows);
        // Each search returns the earliest bucket whose running balance drops below zero, or null
        // if none does. The cautious scenario only moves inflows later, so whenever the normal
        // balance goes negative, the cautious one is negative in that bucket or earlier.
        forecast.FirstNegativeBucket = buckets.FirstOrDefault(b => b.ClosingBalance < 0);
        forecast.FirstCautiousNegativeBucket = buckets.FirstOrDefault(b => b.CautiousClosingBalance < 0);
        // The threshold test runs only when a threshold is supplied, and it checks the normal
        // closing balance, not the cautious one: with a threshold of 5,000, a bucket closing at
        // 4,999.99 is flagged.
        if (request.LowBalanceThreshold is { } threshold)
            forecast.FirstBelowThresholdBucket = buckets.FirstOrDefault(b => b.ClosingBalance < threshold);

        return forecast;
    }

    /// <summary>
    /// Any horizon other than Weekly falls through to six monthly buckets. Buckets are contiguous
    /// in both modes: each Start is the day after the previous End.
    /// </summary>
    private static List<CashFlowBucketDto> BuildBuckets(DateTime today, ForecastHorizon horizon)
    {
        var week = FrenchTypography.IsoWeeks;
        var buckets = new List<CashFlowBucketDto>();
        if (horizon == ForecastHorizon.Weekly)
        {
            // Lundi de la semaine courante (ISO 8601).
            var offset = ((int)today.DayOfWeek + 6) % 7;
            // DayOfWeek counts from Sunday as 0, so adding 6 modulo 7 gives the number of days
            // since Monday. Wednesday (3) gives 2 and Sunday (0) gives 6, so the first bucket
            // always begins today or earlier.
            var monday = today.AddDays(-offset);
            for (var i = 0; i < 13; i++)
            {
                // Week i starts 7·i days after that Monday and ends on its Sunday. The label is
                // the ISO week number of its Monday, formatted with the IsoWeeks culture.
                var start = monday.AddDays(i * 7);
                buckets.Add(new CashFlowBucketDto
                {
                    Start = start,
                    End = start.AddDays(6),
                    Label = ISOWeek.GetWeekOfYear(start).ToString(week),
                    IsWeekly = true
                });
            }
        }
        else
        {
            // The first monthly bucket starts on the first of the current month even when today is
            // later, so the earlier days of this month also fall inside bucket 0.
            var month = new DateTime(today.Year, today.Month, 1);
            for (var i = 0; i < 6; i++)
            {
                var start = month.AddMonths(i);
                // End is the day before the next month's first, which follows each month's length:
                // a February bucket ends on the 28th, or on the 29th in a leap year.
                buckets.Add(new CashFlowBucketDto
                {
                    Start = start,
                    End = start.AddMonths(1).AddDays(-1),
                    Label = week.TextInfo.ToTitleCase(start.ToString("MMMM yyyy", week))
                });
            }
        }

        return buckets;
    }

    /// <summary>
    /// Échéances clients datées et non soldées (appartements, locaux, parkings) jusqu'à l'horizon. Sur demande,
    /// chaque date est décalée du retard moyen observé chez le client.
    /// </summary>
    private async Task<List<CashFlowLineDto>> ClientInstalmentsAsync(
        DateTime horizonEnd,
        bool applyObservedDelays = false)
    {
        var lines = new List<CashFlowLineDto>();
        // Without the option, an empty dictionary makes every lookup in Instalment return zero, so
        // no date moves.
        var delays = applyObservedDelays ? await ObservedDelaysAsync() : new Dictionary<Guid, int>();

        // Each of the three queries keeps only the current schedule version, unpaid rows with both
        // a date and an amount, and dates up to the horizon. Past dates are kept so that overdue
        // instalments land in the first bucket. Rows with a null pending date are left to
        // MilestoneInstalmentsAsync, so the two sources never count the same row.
        var apartmentRows = await _apartmentSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Client)
            .Where(s => s.IsLatestSchedule && s.PaymentStatus != PaymentStatusEnum.Paid &&
                s.PendingPaymentDate != null && s.PendingAmount != null &&
                s.PendingPaymentDate <= horizonEnd)
            .ToListAsync();
        // The horizon filter ran on the scheduled date, but Instalment can push the date later by
        // the observed delay. A line pushed past the last bucket is then skipped by Distribute.
        lines.AddRange(apartmentRows.Select(s =>
            Instalment(s.PendingPaymentDate!.Value, s.PendingAmount!.Value, s.Client, "apartment", s.ApartmentId, delays)));

        var premiseRows = await _premiseSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Client)
            .Where(s => s.IsLatestSchedule && s.PaymentStatus != PaymentStatusEnum.Paid &&
                s.PendingPaymentDate != null && s.PendingAmount != null &&
                s.PendingPaymentDate <= horizonEnd)
            .ToListAsync();
        lines.AddRange(premiseRows.Select(s =>
            Instalment(s.PendingPaymentDate!.Value, s.PendingAmount!.Value, s.Client, "local", s.PremiseId, delays)));

        var parkingRows = await _parkingSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Client)
            .Where(s => s.IsLatestSchedule && s.PaymentStatus != PaymentStatusEnum.Paid &&
                s.PendingPaymentDate != null && s.PendingAmount != null &&
                s.PendingPaymentDate <= horizonEnd)
            .ToListAsync();
        lines.AddRange(parkingRows.Select(s =>
            Instalment(s.PendingPaymentDate!.Value, s.PendingAmount!.Value, s.Client, "parking", s.ParkingId, delays)));

        // Zero or negative pending amounts are discarded here, once all three kinds of line have
        // been built.
        return lines.Where(line => line.Amount > 0).ToList();
    }

    /// <summary>
    /// Turns one schedule row into an inflow line shifted by the client's observed delay. Overdue
    /// status is judged on the original date, so a shifted line still counts as overdue when its
    /// scheduled date has passed. A null client, or one absent from the dictionary, gets a delay of
    /// 0, and the line is not marked estimated.
    /// </summary>
    private static CashFlowLineDto Instalment(DateTime date, decimal amount, Client? client, string entityKind,
        Guid? propertyId, IReadOnlyDictionary<Guid, int> delays)
    {
        var delay = client != null ? delays.GetValueOrDefault(client.Id) : 0;
        return new CashFlowLineDto
        {
            Date = date.Date.AddDays(delay),
            Amount = amount,
            Source = CashFlowSource.ClientInstalment,
            Label = string.Empty,
            PartyName = client == null ? string.Empty : $"{client.FirstName} {client.LastName}".Trim(),
            EntityKind = entityKind,
            EntityId = propertyId ?? Guid.Empty,
            IsOverdue = date.Date < DateTime.Today,
            // Une date décalée par le retard observé n'est plus qu'une estimation.
            IsEstimated = delay > 0
        };
    }

    /// <summary>
    /// Échéances liées à un jalon de chantier et encore sans date : date attendue = réalisation constatée, sinon
    /// prévue, au plus tôt aujourd'hui, plus le délai de paiement.
    /// </summary>
    private async Task<List<CashFlowLineDto>> MilestoneInstalmentsAsync(DateTime horizonEnd)
    {
        var lines = new List<CashFlowLineDto>();

        // Only apartment schedules are read here: current unpaid rows tied to a milestone, with a
        // positive amount and no pending date yet.
        var rows = await _apartmentSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Client)
            .Where(s => s.IsLatestSchedule && s.PaymentStatus != PaymentStatusEnum.Paid &&
                s.MilestoneId != null && s.PendingPaymentDate == null &&
                s.PendingAmount != null && s.PendingAmount > 0)
            .ToListAsync();
        // Returning early skips the milestone query when no row qualifies.
        if (rows.Count == 0) return lines;

        // Rows whose milestone id is not found are filtered out just below, which keeps the
        // dictionary lookup from throwing.
        var milestones = await MilestonesAsync(rows.Select(s => s.MilestoneId!.Value));
        lines.AddRange(rows
            .Where(s => milestones.ContainsKey(s.MilestoneId!.Value))
            .Select(s =>
            {
                var milestone = milestones[s.MilestoneId!.Value];
                var expected = ExpectedMilestoneDate(milestone).AddDays(s.PaymentTermDays);
                return new CashFlowLineDto
                {
                    Date = expected,
                    Amount = s.PendingAmount!.Value,
                    Source = CashFlowSource.ClientInstalment,
                    Label = milestone.Name,
                    PartyName = s.Client == null ? string.Empty : $"{s.Client.FirstName} {s.Client.LastName}".Trim(),
                    EntityKind = "apartment",
                    EntityId = s.ApartmentId ?? Guid.Empty,
                    IsEstimated = true,
                    IsOverdue = false
                };
            })
            .Where(line => line.Date <= horizonEnd));

        return lines;
    }

    /// <summary>
    /// Tranches de crédit des dossiers en déblocage, <em>non encore débloquées</em> : attendues à la date du jalon
    /// associé, pour le montant restant à recevoir.
    /// </summary>
    private async Task<List<CashFlowLineDto>> CreditTranchesAsync(DateTime horizonEnd)
    {
        var lines = new List<CashFlowLineDto>();

        // Only files in the Disbursing status are considered. Their id and client id are projected
        // so that the client name can be resolved later without reloading the files.
        var fileIds = (await _creditFiles.GetAll()
                .AsNoTracking()
                .Where(f => f.Status == CreditFileStatus.Disbursing)
                .Select(f => new { f.Id, f.ClientId })
                .ToListAsync())
            .ToList();
        if (fileIds.Count == 0) return lines;
        var ids = fileIds.Select(f => f.Id).ToList();

        // Tranches already disbursed or without a milestone are skipped, since a tranche's
        // expected date comes only from its milestone.
        var tranches = (await _tranches.GetAll()
                .AsNoTracking()
                .Where(t => ids.Contains(t.CreditFileId) && t.DisbursedAt == null && t.MilestoneId != null)
                .ToListAsync())
            .ToList();
        if (tranches.Count == 0) return lines;

        var milestones = await MilestonesAsync(tranches.Select(t => t.MilestoneId!.Value));
        // Client names are loaded in one query and keyed by id; a client that is not found yields
        // an empty party name through GetValueOrDefault.
        var clientIds = fileIds.Select(f => f.ClientId).Distinct().ToList();
        var clients = (await _clients.GetAll()
                .AsNoTracking()
                .Where(c => clientIds.Contains(c.Id))
                .ToListAsync())
            .ToDictionary(c => c.Id, c => $"{c.FirstName} {c.LastName}".Trim());
        // Every fetched tranche belongs to one of the fetched files, so the lookup by CreditFileId
        // below always finds its key.
        var clientOfFile = fileIds.ToDictionary(f => f.Id, f => f.ClientId);

        // Unlike milestone client lines, no payment term is added: a tranche is expected on the
        // milestone date itself. The amount is what remains to receive, with a null received
        // amount counting as zero, so a 50,000 tranche with 20,000 received yields 30,000, and
        // fully received tranches drop out.
        lines.AddRange(tranches
            .Where(t => milestones.ContainsKey(t.MilestoneId!.Value))
            .Select(t => new CashFlowLineDto
            {
                Date = ExpectedMilestoneDate(milestones[t.MilestoneId!.Value]),
                Amount = t.Amount - (t.ReceivedAmount ?? 0m),
                Source = CashFlowSource.CreditTranche,
                Label = t.Label,
                PartyName = clients.GetValueOrDefault(clientOfFile[t.CreditFileId], string.Empty),
                EntityKind = string.Empty,
                EntityId = t.CreditFileId,
                IsEstimated = true
            })
            .Where(line => line.Amount > 0 && line.Date <= horizonEnd));

        return lines;
    }

    /// <summary>Jalons demandés, indexés par identifiant.</summary>
    private async Task<Dictionary<Guid, ConstructionMilestone>> MilestonesAsync(IEnumerable<Guid> ids)
    {
        // Ids are de-duplicated before the single Contains query. Ids that are not found are
        // simply absent from the returned dictionary, so callers must check ContainsKey.
        var wanted = ids.Distinct().ToList();
        return (await _milestones.GetAll()
                .AsNoTracking()
                .Where(m => wanted.Contains(m.Id))
                .ToListAsync())
            .ToDictionary(m => m.Id, m => m);
    }

    /// <summary>Réalisation constatée, sinon date prévue du jalon — au plus tôt aujourd'hui.</summary>
    private static DateTime ExpectedMilestoneDate(ConstructionMilestone milestone)
    {
        // A reached date wins over the planned date whichever is later, and any past date is
        // raised to today, so a late milestone is expected today rather than in the past.
        var date = (milestone.ReachedDate ?? milestone.PlannedDate).Date;
        return date < DateTime.Today ? DateTime.Today : date;
    }

    /// <summary>
    /// Retard observé, par client : moyenne des écarts (en jours) entre l'échéance de l'échéancier et la date du
    /// règlement effectif, chaque écart borné entre 0 et 90 jours. Un client sans retard est absent du
    /// dictionnaire (donc 0).
    /// </summary>
    private async Task<Dictionary<Guid, int>> ObservedDelaysAsync()
    {
        // Échéances réglées. La jointure se fait via Cashier (Date = date du règlement).
        var rows = await _apartmentSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Cashier)
            .Where(s => s.PaymentStatus == PaymentStatusEnum.Paid && s.ClientId != null && s.PendingPaymentDate != null
                && s.Cashier != null)
            .Select(s => new
            {
                ClientId = s.ClientId!.Value,
                Due = s.PendingPaymentDate!.Value,
                Paid = s.Cashier!.Date
            })
            .ToListAsync();
        // Early payments clamp to 0 instead of going negative, and the int cast truncates the
        // mean: delays of 3, 0 and 10 days average 4.33 and give 4. A mean below one day truncates
        // to 0, and that client is dropped. Delays are learned from apartment schedules only, but
        // they are applied to premise and parking lines of the same client too.
        var groupsInner = rows
            .GroupBy(row => row.ClientId)
            .Select(group => new
            {
                group.Key,
                Delay = (int)group.Average(row => Math.Clamp((row.Paid.Date - row.Due.Date).TotalDays, 0d, 90d))
            })
            .Where(group => group.Delay > 0)
            .ToDictionary(group => group.Key, group => group.Delay);

        return groupsInner;
    }

    private async Task<List<CashFlowLineDto>> SupplierDuesAsync(DateTime horizonEnd)
    {
        // Overdue status comes from the supplier service's own aging, not from a date comparison
        // here. The remaining amount is negated so that it counts as an outflow.
        var schedule = await _supplierDues.GetScheduleAsync();
        return schedule.Dues
            .Where(due => due.Remaining > 0 && due.DueDate <= horizonEnd)
            .Select(due => new CashFlowLineDto
            {
                Date = due.DueDate,
                Amount = -due.Remaining,
                Source = CashFlowSource.SupplierDue,
                Label = due.Label ?? string.Empty,
                PartyName = due.SupplierName,
                EntityKind = "supplier-due",
                EntityId = due.Id,
                IsOverdue = due.Aging == DueAging.Overdue
            })
            .ToList();
    }

    private async Task<List<CashFlowLineDto>> CommissionsAsync(DateTime horizonEnd)
    {
        // Only validated commissions are requested, as a single page of up to 1000 items. Each one
        // is dated on its validation day, so past validations fall into the first bucket as
        // outflows.
        var validated = (await _commissions.GetPagedAsync(new PagedCommissionRequestDto
        {
            Status = CommissionStatus.Validated,
            MaxResultCount = 1000
        })).Items
            .Where(commission => commission.ValidatedAt.HasValue && commission.ValidatedAt.Value.Date <= horizonEnd);

        return validated.Select(commission => new CashFlowLineDto
        {
            Date = commission.ValidatedAt!.Value.Date,
            Amount = -commission.Amount,
            Source = CashFlowSource.Commission,
            Label = commission.PropertyLabel ?? string.Empty,
            PartyName = commission.SellerName ?? string.Empty,
            EntityKind = string.Empty,
            EntityId = commission.Id,
            IsOverdue = false
        }).ToList();
    }

    private async Task<List<CashFlowLineDto>> RentsAsync(DateTime horizonEnd)
    {
        // Rows in the Paye status are excluded in the query. Partially paid rents stay in and
        // contribute only what is left: 1,200 due with 400 paid gives an inflow of 800.
        var rents = await _rents.GetAll().AsNoTracking()
            .Where(rent => rent.Status != RentStatus.Paye && rent.DueDate <= horizonEnd)
            .ToListAsync();
        if (rents.Count == 0) return [];

        // Leases are fetched once for all rents, and a rent whose lease is not found is dropped by
        // the ContainsKey filter below.
        var leaseIds = rents.Select(rent => rent.LeaseId).Distinct().ToList();
        var leases = (await _leases.GetAll().AsNoTracking()
                .Where(lease => leaseIds.Contains(lease.Id))
            .ToListAsync())
            .ToDictionary(lease => lease.Id);

        var today = DateTime.Today;
        return rents
            .Where(rent => leases.ContainsKey(rent.LeaseId) && rent.Amount > rent.PaidAmount)
            .Select(rent =>
            {
                var lease = leases[rent.LeaseId];
                return new CashFlowLineDto
                {
                    Date = rent.DueDate.Date,
                    Amount = rent.Amount - rent.PaidAmount,
                    Source = CashFlowSource.Rent,
                    Label = lease.PropertyLabel ?? string.Empty,
                    PartyName = lease.TenantName,
                    EntityKind = "lease",
                    EntityId = lease.Id,
                    IsOverdue = rent.DueDate.Date < today
                };
            })
            .ToList();
    }

    /// <summary>
    /// Places each line in the bucket whose Start to End range holds its date. A date before the
    /// first Start, such as an overdue item, goes into the first bucket, and a date after the last
    /// End is skipped. Positive and zero amounts add to Inflows, while negative amounts add their
    /// absolute value to Outflows, so both totals stay non-negative.
    /// </summary>
    private static void Distribute(List<CashFlowLineDto> lines, List<CashFlowBucketDto> buckets)
    {
        foreach (var line in lines)
        {
            var bucket = buckets.FirstOrDefault(b => line.Date >= b.Start && line.Date <= b.End)
                         ?? (line.Date < buckets[0].Start ? buckets[0] : null);
            if (bucket == null) continue;

            bucket.Lines.Add(line);
            if (line.Amount >= 0) bucket.Inflows += line.Amount;
            else bucket.Outflows += -line.Amount;
        }

        // Lines are sorted only after all of them have been added, so each bucket lists its items
        // by date whatever order the sources came in.
        foreach (var bucket in buckets)
            bucket.Lines.Sort((a, b) => a.Date.CompareTo(b.Date));
    }

    /// <summary>
    /// Scénario prudent : une part des encaissements certains est reportée de quelques semaines. Le montant
    /// reporté est soustrait de sa période et rendu à la période cible, de sorte qu'il n'est compté qu'une fois.
    /// </summary>
    private static void RollBalances(CashFlowForecastDto forecast, List<CashFlowBucketDto> buckets,
        CashFlowForecastRequestDto request)
    {
        // The percent is clamped to 0–100 and turned into a fraction, and a negative delay becomes
        // 0. Monthly buckets convert the delay in weeks to whole months by dividing by four and
        // rounding up: 6 weeks becomes 2 months, and 1 week becomes 1 month.
        var percent = Math.Clamp(request.CautiousPercent, 0m, 100m) / 100m;
        var delayBuckets = Math.Max(0, request.CautiousDelayWeeks);
        var shiftInBuckets = forecast.Horizon == ForecastHorizon.Weekly
            ? delayBuckets
            : (int)Math.Ceiling(delayBuckets / 4d);

        // shift[i] is the cautious adjustment for bucket i: certain inflows, meaning positive and
        // not estimated, times the percent leave bucket i and come back shiftInBuckets later.
        // Example: 10,000 certain in bucket 0, 20 percent and a weekly delay of 3 give -2,000 on
        // bucket 0 and +2,000 on bucket 3. A target past the last bucket receives nothing, so that
        // amount leaves the horizon; a zero shift returns it to the same bucket and changes
        // nothing.
        var shift = new decimal[buckets.Count];
        for (var i = 0; i < buckets.Count; i++)
        {
            // Seuls les encaissements certains se reportent ; un montant estimé reste à sa date.
            var moved = buckets[i].Lines.Where(l => l.Amount > 0 && !l.IsEstimated).Sum(l => l.Amount) * percent;
            if (moved <= 0) continue;

            shift[i] -= moved;
            var target = i + shiftInBuckets;
            if (target < buckets.Count) shift[target] += moved;
        }

        // Both running balances start from the opening balance and add each bucket's Net in order.
        // Every amount removed is added back no earlier, if at all, so the cautious closing
        // balance is never above the normal one.
        var balance = forecast.OpeningBalance;
        var cautious = forecast.OpeningBalance;
        for (var i = 0; i < buckets.Count; i++)
        {
            balance += buckets[i].Net;
            cautious += buckets[i].Net + shift[i];
            buckets[i].ClosingBalance = balance;
            buckets[i].CautiousClosingBalance = cautious;
        }
    }
}
