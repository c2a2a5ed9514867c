/*
 * Builds a sales-velocity summary for one project. GetAsync gathers the id and status of the
 * project's apartments, premises and parkings, then loads the reservation and sale interactions
 * for those ids. It reduces these to one earliest reservation time and one earliest sale time per
 * unit, and passes them with status counts to SalesVelocity.Compute. All reads are untracked and
 * run one after another.
 */
using CytaVex.Crm;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>
/// Compute the live sales velocity for a project from real CRM events.
/// Sale start = earliest "Réservation" interaction on a unit (start of pipeline);
/// sale end = "Vente confirmée" (Sold flip). Each timestamp traces back to an
/// auditable PartyInteraction row.
/// </summary>
public class SalesVelocityService : AppServiceBase, ISalesVelocityService
{
    /// <summary>
    /// Matched by exact string equality against the interaction Subject, both in the database
    /// filter and in the per-unit lookup, so any other spelling is not counted as a sale.
    /// </summary>
    public const string SaleEvent = "Vente confirmée";

    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<PartyInteraction, Guid> _interactions;

    public SalesVelocityService(
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<PartyInteraction, Guid> interactions,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _interactions = interactions;
    }

    public async Task<SalesVelocityDto> GetAsync(Guid projectId)
    {
        // Units summary across the product kinds attached to the project.
        var statuses = new List<(Guid Id, Status Status)>();
        // Apartments reach their project through floor and bloc, while premises and parkings carry
        // the project id directly.
        statuses.AddRange(await _apartments.GetAll().AsNoTracking()
            .Where(a => a.Floor.Bloc.ProjectId == projectId)
            .Select(a => new ValueTuple<Guid, Status>(a.Id, a.Status))
            .ToListAsync());
        statuses.AddRange(await _premises.GetAll().AsNoTracking()
            .Where(p => p.ProjectId == projectId)
            .Select(p => new ValueTuple<Guid, Status>(p.Id, p.Status))
            .ToListAsync());
        statuses.AddRange(await _parkings.GetAll().AsNoTracking()
            .Where(p => p.ProjectId == projectId)
            .Select(p => new ValueTuple<Guid, Status>(p.Id, p.Status))
            .ToListAsync());

        // When this list is empty, the interaction query is skipped, so Compute receives no units
        // and all counts are zero.
        var ids = statuses.Select(u => u.Id).ToList();

        // All party→unit interactions on this project's units, scoped to the
        // two milestone events we use for the per-deal velocity window.
        List<(Guid? SubjectId, string Subject, DateTime OccurredAt)> events =
            ids.Count == 0
                ? []
                : await _interactions.GetAll()
                    .AsNoTracking()
                    .Where(i => i.SubjectType == ActivitySubjectType.Unit
                        && i.SubjectId != null
                        && ids.Contains(i.SubjectId.Value)
                        && (i.Subject == "Réservation" || i.Subject == SaleEvent))
                    .Select(i => new ValueTuple<Guid?, string, DateTime>(i.SubjectId, i.Subject, i.OccurredAt))
                    .ToListAsync();

        // Each unit gets an entry even with no events, and then both dates are null. With several
        // reservation rows, the earliest OccurredAt wins. A sale with no reservation leaves
        // ReservedAt null. The event list is rescanned for every unit.
        var units = ids.Select(id => new UnitSaleDates(
            UnitId: id,
            ReservedAt: events
                .Where(e => e.SubjectId == id && e.Subject == "Réservation")
                .OrderBy(e => e.OccurredAt)
                .Select(e => (DateTime?)e.OccurredAt)
                .FirstOrDefault(),
            SoldAt: events
                .Where(e => e.SubjectId == id && e.Subject == SaleEvent)
                .OrderBy(e => e.OccurredAt)
                .Select(e => (DateTime?)e.OccurredAt)
                .FirstOrDefault())).ToList();

        // Counts come from current unit status, not from events, so a unit marked Sold with no
        // sale interaction still counts as sold. A status other than these three counts only
        // toward the total.
        return SalesVelocity.Compute(
            today: DateTime.Today,
            units: units,
            unitsTotal: statuses.Count,
            unitsAvailable: statuses.Count(u => u.Status == Status.Available),
            unitsBooked: statuses.Count(u => u.Status == Status.Reserved),
            unitsSold: statuses.Count(u => u.Status == Status.Sold));
    }
}
