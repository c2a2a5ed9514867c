/*
 * Collects unpaid instalments whose due date has passed from the apartment, premise and parking
 * schedules and turns each one into a row for its client. These rows feed two paths. GenerateAsync
 * groups them by client and logs one system-generated follow-up interaction per client.
 * ComposeForClientAsync builds a reminder message for a single client. GetOverdueAsync is the only
 * source both paths use, so a change to its filters affects reminders and messages alike.
 */
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

public class PaymentReminderService : AppServiceBase, IPaymentReminderService
{
    /// <summary>
    /// Every generated subject starts with this text, and GenerateAsync matches it with StartsWith
    /// to detect open reminders. Changing it hides existing open reminders, so the next run would
    /// create duplicates.
    /// </summary>
    public const string SubjectPrefix = "Relance impayés";

    private readonly IRepository<ScheduleApartment, Guid> _apartmentSchedules;
    private readonly IRepository<SchedulePremise, Guid> _premiseSchedules;
    private readonly IRepository<ScheduleParking, Guid> _parkingSchedules;
    private readonly IRepository<PartyInteraction, Guid> _interactions;
    private readonly IRepository<Company.Company, Guid> _companies;
    private readonly IPartyInteractionAppService _interactionService;

    public PaymentReminderService(
        IRepository<ScheduleApartment, Guid> apartmentSchedules,
        IRepository<SchedulePremise, Guid> premiseSchedules,
        IRepository<ScheduleParking, Guid> parkingSchedules,
        IRepository<PartyInteraction, Guid> interactions,
        IRepository<Company.Company, Guid> companies,
        IPartyInteractionAppService interactionService,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartmentSchedules = apartmentSchedules;
        _premiseSchedules = premiseSchedules;
        _parkingSchedules = parkingSchedules;
        _interactions = interactions;
        _companies = companies;
        _interactionService = interactionService;
    }

    /// <summary>
    /// Each query keeps only the latest schedule, with a status other than Paid, a pending date
    /// strictly before today and a client id. Rows whose Client did not load are dropped in memory,
    /// after the query returns.
    /// </summary>
    public async Task<List<OverdueInstalmentDto>> GetOverdueAsync()
    {
        var today = DateTime.Today;
        var overdue = new List<OverdueInstalmentDto>();

        var apartments = await _apartmentSchedules.GetAll().AsNoTracking()
            .Include(s => s.Client).Include(s => s.Apartment)
            .Where(s => s.IsLatestSchedule
                        && s.PaymentStatus != PaymentStatus.Paid
                        && s.PendingPaymentDate != null
                        && s.PendingPaymentDate < today
                        && s.ClientId != null)
            .ToListAsync();
        // If PendingAmount is null, the amount is derived as size × price × percentage / 100,
        // rounded to 2 decimals. For example, 80 × 50000 × 10 / 100 = 400000.00. A missing
        // apartment gives 0.
        overdue.AddRange(apartments.Where(s => s.Client != null).Select(s =>
            Row(s.ClientId!.Value, s.Client!, "Appartement", s.Apartment?.Name,
                s.PendingPaymentDate!.Value,
                s.PendingAmount ?? (s.Apartment == null ? 0m
                                    : Math.Round((decimal)s.Apartment.Size * s.Apartment.Price
                                                 * (decimal)s.Percentage / 100, 2)))));

        var premises = await _premiseSchedules.GetAll().AsNoTracking()
            .Include(s => s.Client).Include(s => s.Premise)
            .Where(s => s.IsLatestSchedule
                        && s.PaymentStatus != PaymentStatus.Paid
                        && s.PendingPaymentDate != null
                        && s.PendingPaymentDate < today
                        && s.ClientId != null)
            .ToListAsync();
        // Premises and parkings derive the amount from TotalPrice instead. For example, 3000000 at
        // 25 % gives 750000.00. A missing premise or parking gives 0.
        overdue.AddRange(premises.Where(s => s.Client != null).Select(s =>
            Row(s.ClientId!.Value, s.Client!, "Local", s.Premise?.Name,
                s.PendingPaymentDate!.Value,
                s.PendingAmount
                ?? Math.Round((s.Premise?.TotalPrice ?? 0m) * (decimal)s.Percentage / 100, 2))));

        var parkings = await _parkingSchedules.GetAll().AsNoTracking()
            .Include(s => s.Client).Include(s => s.Parking)
            .Where(s => s.IsLatestSchedule
                        && s.PaymentStatus != PaymentStatus.Paid
                        && s.PendingPaymentDate != null
                        && s.PendingPaymentDate < today
                        && s.ClientId != null)
            .ToListAsync();
        overdue.AddRange(parkings.Where(s => s.Client != null).Select(s =>
            Row(s.ClientId!.Value, s.Client!, "Parking", s.Parking?.Name,
                s.PendingPaymentDate!.Value,
                s.PendingAmount
                ?? Math.Round((s.Parking?.TotalPrice ?? 0m) * (decimal)s.Percentage / 100, 2))));

        // Rows are sorted with the oldest due date first, across all three property kinds.
        return overdue.OrderBy(o => o.DueDate).ToList();
    }

    /// <summary>
    /// The name is trimmed so that a missing first or last name leaves no stray space. The queries
    /// require a due date before today, so DaysLate is always at least 1.
    /// </summary>
    private static OverdueInstalmentDto Row(Guid clientId, CytaVex.Clients.Client client,
        string kind, string? property, DateTime due, decimal amount) => new()
    {
        ClientId = clientId,
        ClientName = $"{client.FirstName} {client.LastName}".Trim(),
        Phone = client.Phone ?? string.Empty,
        PropertyKind = kind,
        PropertyName = property ?? string.Empty,
        DueDate = due,
        Amount = amount,
        DaysLate = (DateTime.Today - due.Date).Days
    };

    /// <summary>Génère les relances système du jour. Idempotent : un client
    /// qui a déjà une relance ouverte n'en reçoit pas une deuxième.</summary>
    public async Task<ReminderRunDto> GenerateAsync()
    {
        var overdue = await GetOverdueAsync();
        // Gives one group per client. ClientsOverdue counts every group, including those skipped
        // below.
        var byClient = overdue.GroupBy(o => o.ClientId).ToList();

        // Clients ayant déjà une relance ouverte (non terminée).
        var withOpenReminder = (await _interactions.GetAll().AsNoTracking()
            .Where(i => i.IsSystemGenerated
                        && !i.IsFollowUpCompleted
                        && i.Subject!.StartsWith(SubjectPrefix)
                        && i.ClientId != null)
            .Select(i => i.ClientId!.Value)
            .Distinct()
            .ToListAsync()).ToHashSet();

        var result = new ReminderRunDto { ClientsOverdue = byClient.Count };

        foreach (var group in byClient)
        {
            // A reminder stays open until its follow-up is marked completed. Until then, new
            // overdue instalments for that client create no second reminder and are only counted
            // as AlreadyOpen.
            if (withOpenReminder.Contains(group.Key))
            {
                result.AlreadyOpen++;
                continue;
            }

            var total = group.Sum(o => o.Amount);
            var oldest = group.Min(o => o.DueDate);
            var sb = new System.Text.StringBuilder();
            // The notes get one line per instalment, oldest first, with its amount, due date and
            // days late.
            foreach (var item in group.OrderBy(o => o.DueDate))
                sb.AppendLine($"{item.PropertyKind} {item.PropertyName} — " +
                              $"{item.Amount.ToString("N2", Money)} DA " +
                              $"échue le {item.DueDate:dd/MM/yyyy} ({item.DaysLate} j de retard)");

            // The reminder is logged as a call with a high-priority follow-up due today.
            // IsSystemGenerated and the subject prefix must both be set, or the open-reminder
            // check above would not find this entry on the next run.
            await _interactionService.LogAsync(new CreatePartyInteractionDto
            {
                Party = PartyRef.Client(group.Key),
                Type = InteractionType.Appel,
                Subject =
                    $"{SubjectPrefix} — {total.ToString("N2", Money)} DA",
                Notes = sb.ToString().TrimEnd(),
                OccurredAt = DateTime.Now,
                FollowUpDate = DateTime.Today,
                FollowUpNote = $"Relancer pour {total.ToString("N2", Money)} DA " +
                               $"(plus ancienne échéance : {oldest:dd/MM/yyyy}).",
                FollowUpPriority = FollowUpPriority.Haute,
                IsSystemGenerated = true
            });
            result.Created++;
        }

        return result;
    }

    public async Task<string?> ComposeForClientAsync(Guid clientId)
    {
        var all = await GetOverdueAsync();
        var overdue = all.Where(o => o.ClientId == clientId).ToList();
        // Returns null when the client has no overdue row, so callers can tell there is nothing to
        // send.
        if (overdue.Count == 0) return null;

        string? company = null;
        // The company name is looked up only when a current company is set; otherwise null is
        // passed to Compose.
        if (CurrentCompany.CompanyId is { } cid)
            company = await _companies.GetAll().AsNoTracking()
                .Where(c => c.Id == cid).Select(c => c.Name).FirstOrDefaultAsync();

        // Every row belongs to the same client, so the first row's name stands for all of them.
        return ReminderMessage.Compose(overdue[0].ClientName, overdue, company);
    }

    /// <summary>
    /// Shared by every N2 amount in subjects, notes and follow-up notes, so all amounts use the
    /// same French number format.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Money =
        Formatting.FrenchTypography.French;
}
