/*
 * Finds rents left unpaid after their due date, groups them by tenant and sorts them into age
 * buckets, and then drives reminders from that list. GenerateRemindersAsync first closes the
 * reminders of tenants who have caught up. Then, for each tenant with a rent past the grace
 * period, it either raises open reminders to Hot or logs a new system follow-up. A reminder counts
 * as open when it is system-generated, not completed, linked to a client, and its subject starts
 * with SubjectPrefix. Changing that prefix therefore leaves existing reminders that are never
 * found or closed again. The demand letter is built from the same arrears list as the reminders.
 */
using System.Globalization;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Rents left unpaid past their due date, by tenant and by age (under 60 days, 60, 90, older),
/// and their reminders: one open system follow-up per late tenant, raised to the highest priority
/// once a rent is 60 days late, completed when the tenant has caught up.
/// </summary>
public class RentArrearsAppService : AppServiceBase, IRentArrearsAppService
{
    /// <summary>Open reminders are found by this prefix in their subject.</summary>
    public const string SubjectPrefix = "Relance loyers";

    /// <summary>
    /// Amounts in notes and letters are formatted as "N2" with this French culture.
    /// </summary>
    private static readonly CultureInfo Money = FrenchTypography.French;

    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<PartyInteraction, Guid> _interactions;
    private readonly IPartyInteractionAppService _interactionService;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly IUnitOfWork _unitOfWork;

    public RentArrearsAppService(
        IRepository<LeaseRent, Guid> rents,
        IRepository<Lease, Guid> leases,
        IRepository<Client, Guid> clients,
        IRepository<PartyInteraction, Guid> interactions,
        IPartyInteractionAppService interactionService,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _rents = rents;
        _leases = leases;
        _clients = clients;
        _interactions = interactions;
        _interactionService = interactionService;
        _renderer = renderer;
        _output = output;
        _unitOfWork = unitOfWork;
    }

    /// <summary>The age bucket a late rent falls in.</summary>
    public static void AddToBucket(TenantArrearsDto tenant, decimal remaining, int daysLate)
    {
        // Total always gets the amount. The buckets start at 60, 90 and 180 days, so 59 days goes
        // to Current, 60 to Days60, 90 to Days90 and 180 to Older.
        tenant.Total += remaining;
        if (daysLate >= 180) tenant.Older += remaining;
        else if (daysLate >= 90) tenant.Days90 += remaining;
        else if (daysLate >= 60) tenant.Days60 += remaining;
        else tenant.Current += remaining;
    }

    public async Task<List<TenantArrearsDto>> GetArrearsAsync(Guid? tenantId = null)
    {
        var today = DateTime.Today;
        // With no tenantId every lease is taken. The dictionary by lease id is then used to find
        // the tenant and labels of each late rent.
        var leases = await _leases.GetAll().AsNoTracking()
            .Where(l => tenantId == null || l.TenantId == tenantId)
            .Select(l => new { l.Id, l.Number, l.TenantId, l.TenantName, l.PropertyLabel })
            .ToDictionaryAsync(l => l.Id);
        var leaseIds = leases.Keys.ToList();
        // A rent is late when its due date is strictly before today, it is neither Paid nor
        // Cancelled, and something remains to pay. Sorting by due date puts each tenant's oldest
        // rent first.
        var late = await _rents.GetAll().AsNoTracking()
            .Where(r => leaseIds.Contains(r.LeaseId) && r.DueDate < today
                        && r.Status != RentStatus.Paid && r.Status != RentStatus.Cancelled
                        && r.Amount > r.PaidAmount)
            .OrderBy(r => r.DueDate)
            .ToListAsync();
        var open = await OpenReminderTenantsAsync();

        // Rents are grouped by the lease's tenant, and the tenant name comes from the lease of the
        // oldest rent. Tenants with the largest total come first.
        return late.GroupBy(r => leases[r.LeaseId].TenantId).Select(group =>
            {
                var first = leases[group.First().LeaseId];
                var tenant = new TenantArrearsDto { TenantId = group.Key, TenantName = first.TenantName };
                foreach (var rent in group)
                {
                    var lease = leases[rent.LeaseId];
                    // Counted in whole days from the date part of the due date. For example, a
                    // rent due on 1 March and seen on 31 March is 30 days late.
                    var daysLate = (today - rent.DueDate.Date).Days;
                    AddToBucket(tenant, rent.Remaining, daysLate);
                    tenant.Rents.Add(new ArrearRentDto
                    {
                        RentId = rent.Id, LeaseId = rent.LeaseId, LeaseNumber = lease.Number,
                        PropertyLabel = lease.PropertyLabel, Period = rent.Period, DueDate = rent.DueDate,
                        Remaining = rent.Remaining, DaysLate = daysLate,
                    });
                }
                tenant.HasOpenReminder = open.Contains(group.Key);
                // Any amount 90 or more days late flags the tenant for a manager.
                tenant.NeedsManagerAttention = tenant.Days90 + tenant.Older > 0;
                return tenant;
            })
            .OrderByDescending(t => t.Total)
            .ToList();
    }

    public async Task<ArrearsRunDto> GenerateRemindersAsync(int graceDays = 7)
    {
        // The closing pass runs first, and the open reminders are read again inside
        // GetArrearsAsync, so reminders just closed no longer count as open below.
        var result = new ArrearsRunDto { Closed = await CloseSettledRemindersAsync() };
        // A tenant is taken only if some rent is more than graceDays late. With the default of 7,
        // a rent 7 days late does not trigger a reminder and 8 days does.
        var arrears = (await GetArrearsAsync())
            .Where(t => t.Rents.Any(r => r.DaysLate > graceDays))
            .ToList();
        result.TenantsOverdue = arrears.Count;

        foreach (var tenant in arrears)
        {
            var oldest = tenant.Rents.Max(r => r.DaysLate);
            // A tenant who already has an open reminder gets no new one and is only counted.
            if (tenant.HasOpenReminder)
            {
                result.AlreadyOpen++;
                // Escalated counts reminders changed, not tenants, and changes are saved only when
                // a tenant's oldest rent has reached 60 days.
                if (oldest >= 60)
                {
                    var reminders = await OpenRemindersAsync(tenant.TenantId);
                    foreach (var reminder in reminders.Where(r => r.FollowUpPriority != FollowUpPriority.Hot))
                    {
                        reminder.FollowUpPriority = FollowUpPriority.Hot;
                        result.Escalated++;
                    }
                    await _unitOfWork.SaveChangesAsync();
                }
                continue;
            }

            // One note line is written per late rent, oldest first, each with its lease, property,
            // period, remaining amount and days late.
            var lines = tenant.Rents.Select(r =>
                $"{r.LeaseNumber} {r.PropertyLabel} — {r.Period:MM/yyyy} : {r.Remaining.ToString("N2", Money)} DA " +
                $"échu le {r.DueDate:dd/MM/yyyy} ({r.DaysLate} j de retard)");
            // The reminder starts at Hot when the oldest rent is 60 or more days late, and at High
            // otherwise. Its subject starts with the prefix, which is how the reminder is found
            // again.
            await _interactionService.LogAsync(new CreatePartyInteractionDto
            {
                Party = PartyRef.Client(tenant.TenantId),
                Type = InteractionType.Appel,
                Subject = $"{SubjectPrefix} — {tenant.Total.ToString("N2", Money)} DA",
                Notes = string.Join(Environment.NewLine, lines),
                OccurredAt = DateTime.Now,
                FollowUpDate = DateTime.Today,
                FollowUpNote = $"Relancer pour {tenant.Total.ToString("N2", Money)} DA de loyers impayés.",
                FollowUpPriority = oldest >= 60 ? FollowUpPriority.Hot : FollowUpPriority.High,
                IsSystemGenerated = true,
            });
            result.Created++;
        }
        return result;
    }

    public async Task OpenDemandLetterAsync(Guid tenantId) => await _output.OpenAsync(await RenderDemandLetterAsync(tenantId));

    public async Task<string> BuildDemandLetterAsync(Guid tenantId) => (await RenderDemandLetterAsync(tenantId)).Html;

    public async Task<int> CloseSettledRemindersAsync(Guid? tenantId = null)
    {
        // "Still late" ignores the grace period, so a reminder stays open while any rent at all is
        // past due and unpaid.
        var stillLate = (await GetArrearsAsync(tenantId)).Select(t => t.TenantId).ToHashSet();
        // Loaded tracked so that the completion flag set below is saved. The tenantId filter
        // narrows both the arrears and the reminders to one tenant.
        var reminders = await _interactions.GetAll()
            .Where(i => i.IsSystemGenerated && !i.IsFollowUpCompleted && i.ClientId != null
                        && i.Subject!.StartsWith(SubjectPrefix)
                        && (tenantId == null || i.ClientId == tenantId))
            .ToListAsync();
        var settled = reminders.Where(i => !stillLate.Contains(i.ClientId!.Value)).ToList();
        foreach (var reminder in settled) reminder.IsFollowUpCompleted = true;
        if (settled.Count > 0) await _unitOfWork.SaveChangesAsync();
        return settled.Count;
    }

    private async Task<DocumentResult> RenderDemandLetterAsync(Guid tenantId)
    {
        // A tenant with no late rent cannot get a letter. Filtering by tenant gives at most one
        // row.
        var tenant = (await GetArrearsAsync(tenantId)).FirstOrDefault()
                     ?? throw new AppException("TenantHasNoArrears");
        // A tenant missing from the clients leaves the address null rather than stopping the
        // letter.
        var client = await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == tenantId);
        var lines = tenant.Rents.Select(r =>
            $"- {r.PropertyLabel} (bail {r.LeaseNumber}), loyer de {r.Period:MM/yyyy} échu le {r.DueDate:dd/MM/yyyy} : {r.Remaining.ToString("N2", Money)} DA");
        var letter = new DunningLetter
        {
            Recipient = tenant.TenantName,
            RecipientAddress = client?.Address,
            Date = FrenchTypography.LongDate(DateTime.Today),
            Subject = "Mise en demeure de payer",
            Body = $"Madame, Monsieur,{Environment.NewLine}{Environment.NewLine}" +
                   $"Sauf erreur de notre part, les loyers suivants demeurent impayés à ce jour :{Environment.NewLine}" +
                   string.Join(Environment.NewLine, lines) + Environment.NewLine + Environment.NewLine +
                   $"soit un total de {tenant.Total.ToString("N2", Money)} DA. Nous vous mettons en demeure de " +
                   "régler cette somme sous huit jours, faute de quoi nous serons contraints d'engager les voies de droit.",
        };
        // The output name is built from the tenant name as it stands.
        return await _renderer.RenderAsync(DocumentKeys.DunningLetter, letter, Language.Fr, "mise-en-demeure-" + tenant.TenantName);
    }

    /// <summary>
    /// Read untracked and reduced to distinct client ids, because GetArrearsAsync only needs to
    /// know which tenants are covered.
    /// </summary>
    private async Task<HashSet<Guid>> OpenReminderTenantsAsync() =>
        (await _interactions.GetAll().AsNoTracking()
            .Where(i => i.IsSystemGenerated && !i.IsFollowUpCompleted && i.ClientId != null
                        && i.Subject!.StartsWith(SubjectPrefix))
            .Select(i => i.ClientId!.Value)
            .Distinct()
            .ToListAsync()).ToHashSet();

    /// <summary>
    /// Same filter as above but for a single tenant, loaded tracked so that priority changes are
    /// saved.
    /// </summary>
    private Task<List<PartyInteraction>> OpenRemindersAsync(Guid tenantId) =>
        _interactions.GetAll()
            .Where(i => i.IsSystemGenerated && !i.IsFollowUpCompleted && i.ClientId == tenantId
                        && i.Subject!.StartsWith(SubjectPrefix))
            .ToListAsync();
}
