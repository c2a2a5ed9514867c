/*
 * Builds read-only pipeline reports by loading narrow projections from the client, interaction,
 * user and assignment repositories and doing the counting and ratios mostly in memory. Methods
 * taking from and to share one date window: midnight of from through the end of the day given by
 * to, defaulting to the last 90 days, or 30 for agent activity. Loss reasons, source performance
 * and stage conversion are not windowed and read each client's current status. Each method queries
 * independently, so their figures can differ if data changes between calls.
 */
using CytaVex.Authorization.Users;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using System;

namespace CytaVex.Crm;

/// <summary>
/// Executive reporting over the client pipeline — viewings, reasons lost,
/// first response, lead sources, stage conversion and staff activity.
/// </summary>
public class CrmReportingAppService(
    IRepository<Client, Guid> clientRepository,
    IRepository<PartyInteraction, Guid> interactionRepository,
    IRepository<User, long> userRepository,
    IRepository<EntityAssignment, Guid> assignmentRepository,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : CytaVex.AppServiceBase(currentUser, currentCompany), ICrmReportingAppService
{
    private readonly IRepository<Client, Guid> _clientRepository = clientRepository;
    private readonly IRepository<PartyInteraction, Guid> _interactionRepository = interactionRepository;
    private readonly IRepository<User, long> _userRepository = userRepository;
    private readonly IRepository<EntityAssignment, Guid> _assignmentRepository = assignmentRepository;

    /// <summary>
    /// Assignment subject tag used to keep only owner assignments that point at clients.
    /// </summary>
    private const string ClientSubject = "client";

    /// <summary>
    /// Viewings logged in the period, the verdict each produced and how many
    /// viewings each won client took.
    /// </summary>
    /// <remarks>
    /// "Ratio" is viewings per won client — how many visits the team makes for
    /// every deal it closes, the view-to-deal count.
    /// </remarks>
    public async Task<ViewingReportDto> GetViewingReportAsync(DateTime? from = null, DateTime? to = null)
    {
        // The end bound is the midnight after the to date and is compared exclusively, so the
        // whole last day is included.
        var start = (from ?? DateTime.Now.Date.AddDays(-90)).Date;
        var end = (to ?? DateTime.Now.Date).Date.AddDays(1);

        // Only viewings tied to a client are loaded, so the per-client ratio below can read
        // ClientId.Value.
        var viewings = await _interactionRepository.GetAll()
            .AsNoTracking()
            .Where(i => i.Type == InteractionType.Viewing
                     && i.ClientId != null
                     && i.OccurredAt >= start && i.OccurredAt < end)
            .Select(i => new { i.ClientId, i.ViewingFeedback })
            .ToListAsync();

        var report = new ViewingReportDto
        {
            TotalViewings = viewings.Count,
            WithoutFeedback = viewings.Count(v => v.ViewingFeedback == ViewingFeedback.None)
        };
        // Returning here leaves Feedback and ViewingsPerWonClient at their defaults and avoids
        // dividing by zero.
        if (viewings.Count == 0) return report;

        // Share divides by all viewings, including those without feedback, so shares sum below one
        // when some lack it; 10 viewings with 5 of one verdict give 0.5.
        report.Feedback = viewings
            .Where(v => v.ViewingFeedback != ViewingFeedback.None)
            .GroupBy(v => v.ViewingFeedback)
            .Select(g => new ViewingFeedbackCountDto
            {
                Feedback = g.Key,
                Count = g.Count(),
                Share = (double)g.Count() / viewings.Count
            })
            .OrderByDescending(f => f.Count)
            .ToList();

        // Won clients are taken from current status regardless of the window; only their viewings
        // inside the window count.
        var wonClientIds = await _clientRepository.GetAll()
            .AsNoTracking()
            .Where(c => c.Status == ClientStatus.Won)
            .Select(c => c.Id)
            .ToListAsync();

        if (wonClientIds.Count > 0)
        {
            var ownViewings = viewings.Where(v => wonClientIds.Contains(v.ClientId!.Value)).ToList();
            var wonWithViewings = viewings.Where(v => wonClientIds.Contains(v.ClientId!.Value))
                .Select(v => v.ClientId).Distinct().Count();

            // Won clients A and B with 3 and 1 viewings in the window give 4 / 2 = 2; a won client
            // with no viewings in the window is not in the denominator.
            report.ViewingsPerWonClient = wonWithViewings == 0
                ? 0
                : (double)ownViewings.Count / wonWithViewings;
        }

        return report;
    }

    /// <summary>
    /// Groups every currently lost client by reason, with Share as a fraction of all lost clients,
    /// largest group first.
    /// </summary>
    public async Task<List<LossReasonDto>> GetLossReasonsAsync()
    {
        var lost = await _clientRepository.GetAll()
            .AsNoTracking()
            .Where(c => c.Status == ClientStatus.Lost)
            .Select(c => c.LossReason)
            .ToListAsync();

        // An empty list is returned before grouping, so the Share division never sees zero.
        if (lost.Count == 0) return [];

        return lost
            .GroupBy(reason => reason)
            .Select(group => new LossReasonDto
            {
                Reason = group.Key,
                Count = group.Count(),
                Share = (double)group.Count() / lost.Count
            })
            .OrderByDescending(row => row.Count)
            .ToList();
    }

    /// <summary>
    /// How quickly a new enquiry is first answered. Only real outreach counts:
    /// the note the app writes when an enquiry arrives is a record, not a
    /// response.
    /// </summary>
    public async Task<FirstResponseDto> GetFirstResponseAsync(DateTime? from = null, DateTime? to = null)
    {
        var start = (from ?? DateTime.Now.Date.AddDays(-90)).Date;
        var end = (to ?? DateTime.Now.Date).Date.AddDays(1);

        // Leads are the clients created inside the window.
        var leads = await _clientRepository.GetAll()
            .AsNoTracking()
            .Where(c => c.CreationTime >= start && c.CreationTime < end)
            .Select(c => new { c.Id, c.CreationTime })
            .ToListAsync();

        if (leads.Count == 0) return new FirstResponseDto();

        var ids = leads.Select(c => c.Id).ToList();
        // The earliest non-system interaction per lead is found in the database; it is not limited
        // to the window, so a reply after the end date still counts.
        var firstContact = await _interactionRepository.GetAll()
            .AsNoTracking()
            .Where(i => i.ClientId != null && ids.Contains(i.ClientId!.Value) && !i.IsSystemGenerated)
            .GroupBy(i => i.ClientId!.Value)
            .Select(g => new { ClientId = g.Key, First = g.Min(i => i.OccurredAt) })
            .ToListAsync();

        var first = firstContact.ToDictionary(x => x.ClientId, x => x.First);

        var hours = new List<double>();
        var neverAnswered = 0;

        foreach (var lead in leads)
        {
            // A lead with no such interaction is counted as never answered and excluded from the
            // median and the one-day rate.
            if (!first.TryGetValue(lead.Id, out var answered))
            {
                neverAnswered++;
                continue;
            }

            // A lead created at 09:00 and first called at 15:30 the same day gives 6.5 hours.
            var gap = (answered - lead.CreationTime).TotalHours;
            // A contact logged before the lead was created counts as an
            // immediate response.
            hours.Add(Math.Max(0, gap));
        }

        // WithinOneDayRate is over answered leads only, and a gap of exactly 24 hours counts as
        // within one day.
        return new FirstResponseDto
        {
            Answered = hours.Count,
            NeverAnswered = neverAnswered,
            MedianHours = Median(hours),
            WithinOneDayRate = hours.Count == 0
                ? 0
                : (double)hours.Count(h => h <= 24) / hours.Count
        };
    }

    /// <summary>
    /// Sorts a copy; for 1, 2, 3, 4 middle is 2 and the result is (2 + 3) / 2 = 2.5, for 1, 3, 5 it
    /// is 3; an empty list gives 0.
    /// </summary>
    private static double Median(List<double> values)
    {
        if (values.Count == 0) return 0;

        var ordered = values.OrderBy(v => v).ToList();
        var middle = ordered.Count / 2;
        return ordered.Count % 2 == 1
            ? ordered[middle]
            : (ordered[middle - 1] + ordered[middle]) / 2;
    }

    public async Task<List<SourcePerformanceDto>> GetSourcePerformanceAsync()
    {
        // Counts all clients by source and status in one grouped query, with no date window.
        var rows = await _clientRepository.GetAll()
            .AsNoTracking()
            .GroupBy(c => new { c.Source, c.Status })
            .Select(g => new { g.Key.Source, g.Key.Status, Count = g.Count() })
            .ToListAsync();

        // Looping over every enum value, then dropping sources with no clients, keeps the output
        // free of empty rows. It also leaves out any stored source value that is not in the enum.
        // Distinct: NotSpecified is an alias of Unknown and would list it twice.
        return Enum.GetValues<ClientSource>().Distinct()
            .Select(source =>
            {
                var mine = rows.Where(r => r.Source == source).ToList();
                var won = mine.Where(r => r.Status == ClientStatus.Won).Sum(r => r.Count);
                var lost = mine.Where(r => r.Status == ClientStatus.Lost).Sum(r => r.Count);
                // Open is every status other than Won and Lost, so a source with 10 clients, 3 won
                // and 1 lost has 6 open.
                var total = mine.Sum(r => r.Count);
                // Conversion is won over closed, not over total; the example above gives 3 / 4 =
                // 0.75.
                var closed = won + lost;

                return new SourcePerformanceDto
                {
                    Source = source,
                    Total = total,
                    Won = won,
                    Lost = lost,
                    Open = total - closed,
                    ConversionRate = closed == 0 ? 0 : (double)won / closed
                };
            })
            .Where(s => s.Total > 0)
            .OrderByDescending(s => s.Won)
            .ThenByDescending(s => s.Total)
            .ToList();
    }

    /// <summary>
    /// Stage order for the conversion report; Lost and any other status outside this list are left
    /// out of every stage count.
    /// </summary>
    private static readonly ClientStatus[] Funnel =
    {
        ClientStatus.New,
        ClientStatus.Qualified,
        ClientStatus.Viewing,
        ClientStatus.Negotiation,
        ClientStatus.Won
    };

    /// <summary>
    /// Treats a client's current status as having passed every earlier stage, so the count of
    /// clients reaching a stage is that stage plus all later ones.
    /// </summary>
    public async Task<List<StageConversionDto>> GetStageConversionAsync()
    {
        var counts = await _clientRepository.GetAll()
            .AsNoTracking()
            .GroupBy(c => c.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync();

        // A status with no clients yields 0 instead of failing.
        int At(ClientStatus status) =>
            counts.FirstOrDefault(c => c.Status == status)?.Count ?? 0;

        var stages = new List<StageConversionDto>();

        for (var i = 0; i < Funnel.Length; i++)
        {
            // With New 10, Qualified 5, Viewing 3, Negotiation 2 and Won 1, the New stage has 21
            // reached and 11 still ahead, a pass rate of about 0.52.
            var reachedOrPassed = Funnel.Skip(i).Sum(At);
            var stillAhead = Funnel.Skip(i + 1).Sum(At);

            stages.Add(new StageConversionDto
            {
                Status = Funnel[i],
                AtStage = At(Funnel[i]),
                ReachedOrPassed = reachedOrPassed,
                // The share moving on from this stage; the final stage has no
                // onward step, so it reports no rate rather than a misleading
                // zero.
                PassRate = i == Funnel.Length - 1
                    ? null
                    : reachedOrPassed == 0 ? 0 : (double)stillAhead / reachedOrPassed
            });
        }

        return stages;
    }

    public async Task<List<AgentActivityDto>> GetAgentActivityAsync(DateTime? from = null, DateTime? to = null)
    {
        var start = (from ?? DateTime.Now.Date.AddDays(-30)).Date;
        var end = (to ?? DateTime.Now.Date).Date.AddDays(1);

        // Activity counts only manual interactions inside the window.
        var interactions = await _interactionRepository.GetAll()
            .AsNoTracking()
            .Where(i => !i.IsSystemGenerated && i.OccurredAt >= start && i.OccurredAt < end)
            .Select(i => new
            {
                i.PerformedByUserId,
                i.Type,
                i.IsFollowUpCompleted,
                i.FollowUpDate
            })
            .ToListAsync();

        // Owned-client counts are not windowed; the join keeps only owner assignments whose
        // subject is an existing client, and the key is cast to nullable so it can be merged with
        // PerformedByUserId below.
        var owned = await _clientRepository.GetAll()
            .AsNoTracking()
            .Join(
                _assignmentRepository.GetAll()
                    .AsNoTracking()
                    .Where(a => a.SubjectType == ClientSubject && a.Role == EntityAssignmentRole.Owner),
                client => client.Id,
                assignment => assignment.SubjectId,
                (client, assignment) => assignment.UserId)
            .GroupBy(userId => userId)
            .Select(g => new { UserId = (long?)g.Key, Count = g.Count() })
            .ToListAsync();

        // Users appear if they logged activity or own clients; interactions with no performer are
        // attributed to nobody.
        var userIds = interactions
            .Select(i => i.PerformedByUserId)
            .Concat(owned.Select(o => o.UserId))
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .Distinct()
            .ToList();

        // Loads display names only for the users listed; an id with no matching user falls back to
        // an empty name.
        var names = await _userRepository.GetAll()
            .AsNoTracking()
            .Where(u => userIds.Contains(u.Id))
            .Select(u => new { u.Id, u.UserName, u.Name, u.Surname })
            .ToListAsync();

        return userIds
            .Select(id =>
            {
                var mine = interactions.Where(i => i.PerformedByUserId == id).ToList();
                var person = names.FirstOrDefault(n => n.Id == id);
                // Name and surname are joined and trimmed, falling back to the user name and then
                // to an empty string.
                var name = $"{person?.Name} {person?.Surname}".Trim();

                // Meetings include viewings, and a completed follow-up counts only when a
                // follow-up date was set.
                return new AgentActivityDto
                {
                    UserId = id,
                    UserName = name.Length > 0 ? name : person?.UserName ?? string.Empty,
                    Interactions = mine.Count,
                    Calls = mine.Count(i => i.Type == InteractionType.Call),
                    Meetings = mine.Count(i => i.Type is InteractionType.Meeting or InteractionType.Viewing),
                    FollowUpsCompleted = mine.Count(i => i.FollowUpDate != null && i.IsFollowUpCompleted),
                    OwnedClients = owned.FirstOrDefault(o => o.UserId == id)?.Count ?? 0
                };
            })
            .OrderByDescending(a => a.Interactions)
            .ToList();
    }
}
