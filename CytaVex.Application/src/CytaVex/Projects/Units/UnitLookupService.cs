/*
 * Builds summary rows for sellable units (apartments, premises and parkings), projects and market
 * listings, reading every repository through no-tracking queries. ReadAsync runs one projected
 * query per unit kind after applying a caller-supplied narrowing function, and ListingsAsync does
 * the same for listings, optionally adding lease figures from RentalFiguresAsync.
 * GetForClientAsync, GetAllAsync and GetAsync combine these helpers, while NameManyAsync resolves
 * many (kind, id) pairs at once with one query per kind. The queries run one after another, and
 * only the injected repositories are shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CytaVex.Cashiers;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Rentals;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects.Units;

/// <inheritdoc />
public class UnitLookupService : AppServiceBase, IUnitLookupService
{
    /// <summary>
    /// Each repository is only read in this class, and every query here starts with AsNoTracking,
    /// so returned entities are not attached for change tracking.
    /// </summary>
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<ListingBooking, Guid> _bookings;

    /// <summary>Builds the service over the repositories it draws from.</summary>
    public UnitLookupService(
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<Project, Guid> projects,
        IRepository<Listing, Guid> listings,
        IRepository<Lease, Guid> leases,
        IRepository<LeaseRent, Guid> rents,
        IRepository<ListingBooking, Guid> bookings,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _projects = projects;
        _listings = listings;
        _leases = leases;
        _rents = rents;
        _bookings = bookings;
    }

    /// <summary>
    /// Gathers the units the client owns (ClientId match) and then the listings the client leases
    /// or has booked, so the result holds apartments, premises, parkings and then listings, in that
    /// order.
    /// </summary>
    public async Task<List<UnitSummaryDto>> GetForClientAsync(Guid clientId)
    {
        // Each lambda narrows one kind to the client's own units before ReadAsync projects it.
        var units = await ReadAsync(
            apartments => apartments.Where(unit => unit.ClientId == clientId),
            premises => premises.Where(unit => unit.ClientId == clientId),
            parkings => parkings.Where(unit => unit.ClientId == clientId));

        // Listings the client leases or has booked are added as well, with their
        // rental figures.
        var rented = await _leases.GetAll()
            .AsNoTracking()
            .Where(lease => lease.TenantId == clientId && lease.ListingId != null)
            .Select(lease => lease.ListingId!.Value)
            .Distinct()
            .ToListAsync();

        // Every booking row of the client counts, with no status filter, and only its listing id
        // is kept.
        var viewed = await _bookings.GetAll()
            .AsNoTracking()
            .Where(booking => booking.ClientId == clientId)
            .Select(booking => booking.ListingId)
            .Distinct()
            .ToListAsync();

        // Merging and deduplicating means a listing both leased and booked shows up once, e.g.
        // rented {A, B} and viewed {B, C} give {A, B, C}.
        var wanted = rented.Concat(viewed).Distinct().ToList();
        // When the client has no leases or bookings, the listing query and the rental-figure
        // queries are skipped.
        if (wanted.Count > 0)
        {
            units.AddRange(await ListingsAsync(
                listings => listings.Where(listing => wanted.Contains(listing.Id)),
                withFigures: true));
        }

        return units;
    }

    /// <summary>
    /// The identity lambdas leave each query unchanged, so every row that the repositories' GetAll
    /// yields is read.
    /// </summary>
    public async Task<List<UnitSummaryDto>> GetAllAsync()
    {
        var units = await ReadAsync(
            apartments => apartments,
            premises => premises,
            parkings => parkings);

        // Every listing, without rental figures.
        units.AddRange(await ListingsAsync(listings => listings, withFigures: false));
        return units;
    }

    /// <summary>
    /// Returns null when no row of the requested kind has that id; project and listing kinds take
    /// their own paths before the unit kinds.
    /// </summary>
    public async Task<UnitSummaryDto?> GetAsync(CashierPropertyType kind, Guid id)
    {
        if (kind == CashierPropertyType.Project)
        {
            // A project summary carries only its name, with ProjectId set to its own id and no
            // price or paid amounts.
            var project = await _projects.GetAll()
                .AsNoTracking()
                .FirstOrDefaultAsync(candidate => candidate.Id == id);
            return project is null
                ? null
                : new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Project,
                    Id = project.Id,
                    Name = project.Name,
                    ProjectId = project.Id,
                };
        }

        if (kind == CashierPropertyType.Listing)
        {
            // Reuses the listing path with figures, so the single result includes its monthly rent
            // and overdue balance.
            return (await ListingsAsync(listings => listings.Where(listing => listing.Id == id), withFigures: true)).FirstOrDefault();
        }

        // Only the query for the requested kind is narrowed to the id, and the other two select
        // nothing, so at most one row comes back. Any kind outside the five handled here makes all
        // three select nothing, giving null.
        return (await ReadAsync(
                apartments => kind == CashierPropertyType.Apartment
                    ? apartments.Where(unit => unit.Id == id)
                    : apartments.Where(_ => false),
                premises => kind == CashierPropertyType.Premise
                    ? premises.Where(unit => unit.Id == id)
                    : premises.Where(_ => false),
                parkings => kind == CashierPropertyType.Parking
                    ? parkings.Where(unit => unit.Id == id)
                    : parkings.Where(_ => false)))
            .FirstOrDefault();
    }

    /// <summary>
    /// Returns names keyed by (kind, id) without prices or paid amounts. Pairs whose row is not
    /// found are simply absent from the dictionary, so callers must test for the key.
    /// </summary>
    public async Task<Dictionary<(CashierPropertyType Kind, Guid Id), UnitSummaryDto>> NameManyAsync(
        IEnumerable<(CashierPropertyType Kind, Guid Id)> units)
    {
        // Tuple equality collapses repeated pairs, so each id is queried once per kind.
        var wanted = units.Distinct().ToList();
        var named = new Dictionary<(CashierPropertyType, Guid), UnitSummaryDto>();
        // An empty input returns an empty dictionary without touching the database.
        if (wanted.Count == 0)
        {
            return named;
        }

        // Splitting by kind lets each table be queried once; pairs of any other kind fall into
        // none of the lists and are never resolved.
        var apartmentIds = Ids(wanted, CashierPropertyType.Apartment);
        var premiseIds = Ids(wanted, CashierPropertyType.Premise);
        var parkingIds = Ids(wanted, CashierPropertyType.Parking);
        var projectIds = Ids(wanted, CashierPropertyType.Project);
        var listingIds = Ids(wanted, CashierPropertyType.Listing);

        if (apartmentIds.Count > 0)
        {
            // Apartments have no direct project link, so the projection walks floor, block and
            // project. The cast to Guid? lets the project column hold null.
            var rows = await _apartments.GetAll()
                .AsNoTracking()
                .Where(unit => apartmentIds.Contains(unit.Id))
                .Select(unit => new
                {
                    unit.Id,
                    unit.Name,
                    // The project is reached through the floor and the block.
                    ProjectId = (Guid?)unit.Floor!.Bloc!.ProjectId,
                    ProjectName = unit.Floor!.Bloc!.Project!.Name,
                })
                .ToListAsync();
            foreach (var row in rows)
            {
                // The indexer writes the entry, and names or project names that come back null
                // become empty strings.
                named[(CashierPropertyType.Apartment, row.Id)] = new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Apartment,
                    Id = row.Id,
                    Name = row.Name ?? string.Empty,
                    ProjectId = row.ProjectId,
                    ProjectName = row.ProjectName ?? string.Empty,
                };
            }
        }

        // Premises hold their project id directly, unlike apartments.
        if (premiseIds.Count > 0)
        {
            var rows = await _premises.GetAll()
                .AsNoTracking()
                .Where(unit => premiseIds.Contains(unit.Id))
                .Select(unit => new
                {
                    unit.Id,
                    unit.Name,
                    ProjectId = (Guid?)unit.ProjectId,
                    ProjectName = unit.Project!.Name,
                })
                .ToListAsync();
            foreach (var row in rows)
            {
                named[(CashierPropertyType.Premise, row.Id)] = new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Premise,
                    Id = row.Id,
                    Name = row.Name ?? string.Empty,
                    ProjectId = row.ProjectId,
                    ProjectName = row.ProjectName ?? string.Empty,
                };
            }
        }

        // Parkings also hold their project id directly.
        if (parkingIds.Count > 0)
        {
            var rows = await _parkings.GetAll()
                .AsNoTracking()
                .Where(unit => parkingIds.Contains(unit.Id))
                .Select(unit => new
                {
                    unit.Id,
                    unit.Name,
                    ProjectId = (Guid?)unit.ProjectId,
                    ProjectName = unit.Project!.Name,
                })
                .ToListAsync();
            foreach (var row in rows)
            {
                named[(CashierPropertyType.Parking, row.Id)] = new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Parking,
                    Id = row.Id,
                    Name = row.Name ?? string.Empty,
                    ProjectId = row.ProjectId,
                    ProjectName = row.ProjectName ?? string.Empty,
                };
            }
        }

        if (projectIds.Count > 0)
        {
            var rows = await _projects.GetAll()
                .AsNoTracking()
                .Where(project => projectIds.Contains(project.Id))
                .Select(project => new { project.Id, project.Name })
                .ToListAsync();
            foreach (var row in rows)
            {
                // As in GetAsync, a project points ProjectId at itself and leaves ProjectName
                // unset.
                named[(CashierPropertyType.Project, row.Id)] = new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Project,
                    Id = row.Id,
                    Name = row.Name ?? string.Empty,
                    ProjectId = row.Id,
                };
            }
        }

        if (listingIds.Count > 0)
        {
            var rows = await _listings.GetAll()
                .AsNoTracking()
                .Where(listing => listingIds.Contains(listing.Id))
                .Select(listing => new { listing.Id, listing.Name })
                .ToListAsync();
            foreach (var row in rows)
            {
                // Listings here get only their name, with no client id or rental figures, unlike
                // the rows from ListingsAsync.
                named[(CashierPropertyType.Listing, row.Id)] = new UnitSummaryDto
                {
                    Kind = CashierPropertyType.Listing,
                    Id = row.Id,
                    Name = row.Name ?? string.Empty,
                };
            }
        }

        return named;
    }

    /// <summary>Market listings, narrowed by the caller.</summary>
    private async Task<List<UnitSummaryDto>> ListingsAsync(
        Func<IQueryable<Listing>, IQueryable<Listing>> narrow,
        bool withFigures)
    {
        // The caller's narrowing runs on a no-tracking query, and only id, name and client id are
        // fetched.
        var rows = await narrow(_listings.GetAll().AsNoTracking())
            .Select(listing => new
            {
                listing.Id,
                listing.Name,
                listing.ClientId,
            })
            .ToListAsync();

        // Returning early avoids the lease and rent queries when no listing matched.
        if (rows.Count == 0)
        {
            return new List<UnitSummaryDto>();
        }

        // Without figures the dictionary is empty, so every row's Rental gets the default value.
        // The same happens with figures for a listing that has no leases.
        var figures = withFigures
            ? await RentalFiguresAsync(rows.Select(row => row.Id).ToList())
            : new Dictionary<Guid, RentalFigures>();

        return rows.Select(row => new UnitSummaryDto
        {
            Kind = CashierPropertyType.Listing,
            Id = row.Id,
            Name = row.Name ?? string.Empty,
            ClientId = row.ClientId,
            Rental = figures.GetValueOrDefault(row.Id),
        }).ToList();
    }

    /// <summary>The monthly rent and the overdue balance of each listing's leases.</summary>
    ///
    /// <remarks>
    /// <para>
    /// The monthly figure is the one of the active lease; without one, the latest
    /// lease by start date counts. The overdue balance sums what is left on every
    /// rent due by today that is not cancelled, over all leases of the listing.
    /// </para>
    /// </remarks>
    private async Task<Dictionary<Guid, RentalFigures>> RentalFiguresAsync(List<Guid> listingIds)
    {
        // The monthly figure of a lease is its rent plus its charges, e.g. 800 + 50 gives 850.
        var leases = await _leases.GetAll()
            .AsNoTracking()
            .Where(lease => lease.ListingId != null && listingIds.Contains(lease.ListingId!.Value))
            .Select(lease => new
            {
                lease.Id,
                ListingId = lease.ListingId!.Value,
                lease.Status,
                lease.StartDate,
                Monthly = lease.MonthlyRent + lease.MonthlyCharges,
            })
            .ToListAsync();

        // No leases means no rent query and an empty result, so every listing gets the default
        // figures.
        if (leases.Count == 0)
        {
            return new();
        }

        var leaseIds = leases.Select(lease => lease.Id).ToList();
        // DateTime.Today is the local date at midnight, so rents due today count as overdue.
        var today = DateTime.Today;
        var rents = await _rents.GetAll()
            .AsNoTracking()
            .Where(rent => leaseIds.Contains(rent.LeaseId) && rent.DueDate <= today && rent.Status != RentStatus.Cancelled)
            .Select(rent => new { rent.LeaseId, Left = rent.Amount - rent.PaidAmount })
            .ToListAsync();
        // Each rent's remainder is Amount minus PaidAmount, e.g. 500 − 200 = 300, and these are
        // summed per lease. Fully paid rents add 0, and a payment above the amount gives a
        // negative remainder that lowers the sum.
        var overdue = rents.GroupBy(rent => rent.LeaseId).ToDictionary(group => group.Key, group => group.Sum(rent => rent.Left));

        return leases.GroupBy(lease => lease.ListingId).ToDictionary(
            group => group.Key,
            group =>
            {
                // An active lease wins. The query sets no order, so which active lease is taken
                // when several exist is not fixed. Without one, the latest start date decides,
                // e.g. of two ended leases started in January and March, March's lease supplies
                // the monthly figure.
                var shown = group.FirstOrDefault(lease => lease.Status == LeaseStatus.Active) ?? group.OrderByDescending(lease => lease.StartDate).First();
                // The overdue balance adds up every lease of the listing, with leases that have no
                // due rents counting 0.
                return new RentalFigures(shown.Monthly, group.Sum(lease => overdue.GetValueOrDefault(lease.Id)));
            });
    }

    /// <summary>
    /// Keeps the input order and returns an empty list when no pair has that kind.
    /// </summary>
    private static List<Guid> Ids(IEnumerable<(CashierPropertyType Kind, Guid Id)> wanted, CashierPropertyType kind)
    {
        return wanted.Where(unit => unit.Kind == kind).Select(unit => unit.Id).ToList();
    }

    /// <summary>
    /// Runs the apartment, premise and parking queries one after another and appends their rows in
    /// that order. Each lambda must return a query over the same entity, so callers narrow but do
    /// not reshape.
    /// </summary>
    private async Task<List<UnitSummaryDto>> ReadAsync(
        Func<IQueryable<Apartment>, IQueryable<Apartment>> apartments,
        Func<IQueryable<Premise>, IQueryable<Premise>> premises,
        Func<IQueryable<Parking>, IQueryable<Parking>> parkings)
    {
        var units = new List<UnitSummaryDto>();

        // Amount, Size and Price are fetched so the agreed price can be computed in memory after
        // the query.
        var apartmentRows = await apartments(_apartments.GetAll().AsNoTracking())
            .Select(unit => new
            {
                unit.Id,
                unit.Name,
                ProjectId = (Guid?)unit.Floor!.Bloc!.ProjectId,
                ProjectName = unit.Floor!.Bloc!.Project!.Name,
                Amount = unit.Amount,
                Size = unit.Size,
                Price = unit.Price,
                Status = unit.Status,
                ClientId = unit.ClientId,
                // What has been cashed against the unit's schedule lines.
                Paid = unit.ScheduleApartment!.Where(line => line.Cashier != null).Sum(line => line.Cashier!.Amount) ?? 0m,
            })
            .ToListAsync();

        foreach (var row in apartmentRows)
        {
            units.Add(new UnitSummaryDto
            {
                Kind = CashierPropertyType.Apartment,
                Id = row.Id,
                Name = row.Name ?? string.Empty,
                ProjectId = row.ProjectId,
                ProjectName = row.ProjectName ?? string.Empty,
                Price = UnitPricing.Agreed(row.Amount, row.Size, row.Price),
                Paid = row.Paid,
                Status = row.Status,
                ClientId = row.ClientId,
            });
        }

        // Premises read their project directly and sum the amounts cashed against their schedule
        // lines, 0 when none.
        var premiseRows = await premises(_premises.GetAll().AsNoTracking())
            .Select(unit => new
            {
                unit.Id,
                unit.Name,
                ProjectId = (Guid?)unit.ProjectId,
                ProjectName = unit.Project!.Name,
                unit.TotalPrice,
                Status = unit.Status,
                ClientId = unit.ClientId,
                Paid = unit.SchedulePremises.Where(line => line.Cashier != null).Sum(line => line.Cashier!.Amount) ?? 0m,
            })
            .ToListAsync();

        foreach (var row in premiseRows)
        {
            units.Add(new UnitSummaryDto
            {
                Kind = CashierPropertyType.Premise,
                Id = row.Id,
                Name = row.Name ?? string.Empty,
                ProjectId = row.ProjectId,
                ProjectName = row.ProjectName ?? string.Empty,
                Price = row.TotalPrice ?? 0m,
                Paid = row.Paid,
                Status = row.Status,
                ClientId = row.ClientId,
            });
        }

        // Parkings are read like premises, through their own schedule lines.
        var parkingRows = await parkings(_parkings.GetAll().AsNoTracking())
            .Select(unit => new
            {
                unit.Id,
                unit.Name,
                ProjectId = (Guid?)unit.ProjectId,
                ProjectName = unit.Project!.Name,
                unit.TotalPrice,
                Status = unit.Status,
                ClientId = unit.ClientId,
                Paid = unit.ScheduleParkings.Where(line => line.Cashier != null).Sum(line => line.Cashier!.Amount) ?? 0m,
            })
            .ToListAsync();

        foreach (var row in parkingRows)
        {
            units.Add(new UnitSummaryDto
            {
                Kind = CashierPropertyType.Parking,
                Id = row.Id,
                Name = row.Name ?? string.Empty,
                ProjectId = row.ProjectId,
                ProjectName = row.ProjectName ?? string.Empty,
                Price = row.TotalPrice ?? 0m,
                Paid = row.Paid,
                Status = row.Status,
                ClientId = row.ClientId,
            });
        }

        // Rows are in kind order, and within a kind in whatever order the database returns them.
        return units;
    }
}
