/*
 * Matches clients' stored search criteria against currently available stock, in both directions.
 * Criteria live on the client entity and are read and written by the criteria methods.
 * LoadAvailablePropertiesAsync gathers available apartments, premises and parkings from non-draft
 * projects, plus available listings, into one PropertyMatchDto list. Score then drops hard
 * mismatches and turns the criteria that were filled in into a percentage. The search methods rank
 * or filter that output, and each call loads fresh data with no state kept between calls.
 */
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Projects;
using CytaVex.Crm.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>
/// Stateless apart from injected dependencies; every query method reloads stock, so results reflect
/// the database at call time.
/// </summary>
public class PropertyMatchingAppService : AppServiceBase, IPropertyMatchingAppService
{
    // Prices up to this fraction above the budget are still kept, flagged as slightly over budget.
    private static readonly decimal StretchTolerance = 0.10m;

    private readonly IRepository<Client, Guid> _clientRepository;
    private readonly IRepository<Project, Guid> _projectRepository;
    private readonly IRepository<Listing, Guid> _listingRepository;
    private readonly IListingAvailabilityService _availability;
    private readonly IUnitOfWork _unitOfWork;

    public PropertyMatchingAppService(
        IRepository<Client, Guid> clientRepository,
        IRepository<Project, Guid> projectRepository,
        IRepository<Listing, Guid> listingRepository,
        IListingAvailabilityService availability,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _clientRepository = clientRepository;
        _projectRepository = projectRepository;
        _listingRepository = listingRepository;
        _availability = availability;
        _unitOfWork = unitOfWork;
    }

    public async Task<MatchCriteriaDto> GetCriteriaAsync(Guid clientId)
    {
        // Read-only, so tracking is skipped; an unknown id throws AppException rather than
        // returning empty criteria.
        var client = await _clientRepository.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == clientId)
            ?? throw new AppException("Client not found.");

        return new MatchCriteriaDto
        {
            BudgetMin = client.BudgetMin,
            BudgetMax = client.BudgetMax,
            PreferredPropertyKind = client.PreferredPropertyKind,
            MinSize = client.MinSize,
            PreferredProjectId = client.PreferredProjectId
        };
    }

    public async Task SaveCriteriaAsync(Guid clientId, MatchCriteriaDto criteria)
    {
        // Loaded with tracking because the entity is modified and saved below.
        var client = await _clientRepository.GetAll()
            .FirstOrDefaultAsync(c => c.Id == clientId)
            ?? throw new AppException("Client not found.");

        // All five fields are overwritten as given, so a null in the DTO clears the stored value
        // instead of keeping the old one.
        client.BudgetMin = criteria.BudgetMin;
        client.BudgetMax = criteria.BudgetMax;
        client.PreferredPropertyKind = criteria.PreferredPropertyKind;
        client.MinSize = criteria.MinSize;
        client.PreferredProjectId = criteria.PreferredProjectId;

        await _clientRepository.UpdateAsync(client);
        await _unitOfWork.SaveChangesAsync();
    }

    // Reverse search: properties that fit this client. Returns an empty list
    // when the client has no criteria yet.
    public async Task<List<PropertyMatchDto>> FindMatchesForClientAsync(Guid clientId, int maxResults = 25)
    {
        // Throws through GetCriteriaAsync for an unknown client, so only a known client without
        // criteria gets the empty list.
        var criteria = await GetCriteriaAsync(clientId);
        if (criteria.IsEmpty)
        {
            return new List<PropertyMatchDto>();
        }

        // Narrows the load to the preferred kind when one is set; Score would reject other kinds
        // anyway, so this only saves queries.
        var available = await LoadAvailablePropertiesAsync(criteria.PreferredPropertyKind);

        // Null results are hard mismatches and are dropped. Equal scores are ordered cheapest
        // first, and a zero or negative maxResults yields an empty list.
        return available
            .Select(p => Score(p, criteria))
            .Where(match => match != null)
            .OrderByDescending(m => m!.Score)
            .ThenBy(m => m!.Price)
            .Take(maxResults)
            .ToList()!;
    }

    // Forward search: clients whose criteria fit this specific property.
    public async Task<List<ClientMatchDto>> FindClientsForPropertyAsync(
        PropertyKind kind, Guid propertyId, int maxResults = 25)
    {
        // The whole kind is loaded to find one unit, so a sold unit, an unknown id or a kind that
        // does not match the unit all give an empty list.
        var available = await LoadAvailablePropertiesAsync(kind);
        var property = available.FirstOrDefault(p => p.PropertyId == propertyId);
        if (property == null)
        {
            return new List<ClientMatchDto>();
        }

        // Closed and Lost clients are excluded, and only the columns needed for scoring and
        // display are fetched.
        var clients = await _clientRepository.GetAll()
            .AsNoTracking()
            .Where(c => c.Status != ClientStatus.Closed && c.Status != ClientStatus.Lost)
            .Select(c => new
            {
                c.Id,
                c.FirstName,
                c.LastName,
                c.Phone,
                c.Status,
                c.BudgetMin,
                c.BudgetMax,
                c.PreferredPropertyKind,
                c.MinSize,
                c.PreferredProjectId
            })
            .ToListAsync();

        // Clients without criteria are skipped before scoring. Equal scores keep the order
        // returned by the client query, because no secondary sort is applied.
        return clients
            .Select(c => new
            {
                Client = c,
                Criteria = new MatchCriteriaDto
                {
                    BudgetMin = c.BudgetMin,
                    BudgetMax = c.BudgetMax,
                    PreferredPropertyKind = c.PreferredPropertyKind,
                    MinSize = c.MinSize,
                    PreferredProjectId = c.PreferredProjectId
                }
            })
            .Where(x => !x.Criteria.IsEmpty)
            .Select(x => new { x.Client, Match = Score(property, x.Criteria) })
            .Where(x => x.Match != null)
            .OrderByDescending(x => x.Match!.Score)
            .Take(maxResults)
            .Select(x => new ClientMatchDto
            {
                ClientId = x.Client.Id,
                FullName = (x.Client.FirstName + " " + x.Client.LastName).Trim(),
                Phone = x.Client.Phone,
                Score = x.Match!.Score,
                Reasons = x.Match.Reasons,
                Status = (int)x.Client.Status
            })
            .ToList();
    }

    /// <summary>
    /// Live clients whose criteria fit at least one available property with a score at
    /// or above <paramref name="minScore"/>.
    /// </summary>
    public async Task<List<ClientAlertDto>> FindStrongMatchesAsync(int minScore = 80, int maxClients = 10)
    {
        // All kinds are loaded once and reused for every client, so a null kind here means no kind
        // filter.
        var allProperties = await LoadAvailablePropertiesAsync(null);
        if (allProperties.Count == 0)
        {
            return new List<ClientAlertDto>();
        }

        var clients = await _clientRepository.GetAll()
            .AsNoTracking()
            .Where(c => c.Status != ClientStatus.Closed && c.Status != ClientStatus.Lost)
            .Select(c => new
            {
                c.Id,
                c.FirstName,
                c.LastName,
                c.BudgetMin,
                c.BudgetMax,
                c.PreferredPropertyKind,
                c.MinSize,
                c.PreferredProjectId
            })
            .ToListAsync();

        var alerts = new List<ClientAlertDto>();
        foreach (var client in clients)
        {
            var criteria = new MatchCriteriaDto
            {
                BudgetMin = client.BudgetMin,
                BudgetMax = client.BudgetMax,
                PreferredPropertyKind = client.PreferredPropertyKind,
                MinSize = client.MinSize,
                PreferredProjectId = client.PreferredProjectId
            };
            if (criteria.IsEmpty)
            {
                continue;
            }

            // Only matches at or above minScore count. After the descending sort, index 0 is the
            // best one, with ties kept in load order.
            var strongMatches = allProperties
                .Select(p => Score(p, criteria))
                .Where(m => m != null && m.Score >= minScore)
                .OrderByDescending(m => m!.Score)
                .ToList();

            if (strongMatches.Count == 0)
            {
                continue;
            }

            alerts.Add(new ClientAlertDto
            {
                ClientId = client.Id,
                FullName = (client.FirstName + " " + client.LastName).Trim(),
                MatchCount = strongMatches.Count,
                TopPropertyName = strongMatches[0]!.Name
            });

            // The check follows the Add, so at least one alert is returned when any client
            // qualifies, even if maxClients is zero. Clients after the cut-off are never examined,
            // so which clients appear depends on query order, not on match strength.
            if (alerts.Count >= maxClients)
            {
                break;
            }
        }
        return alerts;
    }

    public async Task<List<PropertyMatchDto>> SearchAvailableAsync(
        string? search = null, PropertyKind? kind = null, int maxResults = 60)
    {
        var available = await LoadAvailablePropertiesAsync(kind);

        // A null or whitespace-only search applies no text filter.
        var term = search?.Trim() ?? string.Empty;
        if (term.Length > 0)
        {
            available = available.Where(p =>
                    Contains(p.Name, term) ||
                    Contains(p.ProjectName, term) ||
                    Contains(p.TypeName, term))
                .ToList();
        }

        // Score is not applied here, so score, reasons and budget flags keep their defaults.
        return available
            .OrderBy(p => p.ProjectName)
            .ThenBy(p => p.Name)
            .Take(maxResults)
            .ToList();
    }

    /// <summary>
    /// Null or empty fields never match. Matching is case-insensitive under the current culture.
    /// </summary>
    private static bool Contains(string? value, string text) =>
        !string.IsNullOrEmpty(value) && value.Contains(text, StringComparison.CurrentCultureIgnoreCase);

    // Loads the available project stock and listings, normalised into one list.
    private async Task<List<PropertyMatchDto>> LoadAvailablePropertiesAsync(PropertyKind? kind)
    {
        var results = new List<PropertyMatchDto>();
        // A deferred query reused by each branch below, each run as its own database query; draft
        // projects are excluded throughout.
        var projects = _projectRepository.GetAll().AsNoTracking().Where(p => !p.IsDraft);

        // A null kind runs all four branches and combines their results.
        if (kind == null || kind == PropertyKind.Apartment)
        {
            // Walks project, bloc, floor and apartment, keeping only units whose status is
            // Available. TypeName stays null when the apartment has no type.
            var hit = await projects
                .SelectMany(p => p.Blocs).SelectMany(b => b.Floors).SelectMany(f => f.Apartments)
                .Where(a => a.Status == UnitStatus.Available)
                .Select(a => new PropertyMatchDto
                {
                    PropertyId = a.Id,
                    Kind = PropertyKind.Apartment,
                    Name = a.Name,
                    ProjectId = a.Floor.Bloc.ProjectId,
                    ProjectName = a.Floor.Bloc.Project.Name,
                    Price = a.Price,
                    Size = a.Size,
                    TypeName = a.ApartmentType != null ? a.ApartmentType.Name : null
                })
                .ToListAsync();
            results.AddRange(hit);
        }

        if (kind == null || kind == PropertyKind.Premise)
        {
            // A premise without a total price is given a price of 0, so it passes any budget
            // ceiling but fails any positive minimum budget.
            var hit = await projects.SelectMany(p => p.Premises)
                .Where(p => p.Status == UnitStatus.Available)
                .Select(p => new PropertyMatchDto
                {
                    PropertyId = p.Id,
                    Kind = PropertyKind.Premise,
                    Name = p.Name,
                    ProjectId = p.ProjectId,
                    ProjectName = p.Project.Name,
                    Price = p.TotalPrice ?? 0,
                    Size = p.Size
                })
                .ToListAsync();
            results.AddRange(hit);
        }

        if (kind == null || kind == PropertyKind.Parking)
        {
            // Size is fixed at 0; Score stops counting the size criterion for parkings because of
            // this.
            var hit = await projects.SelectMany(p => p.Parkings)
                .Where(p => p.Status == UnitStatus.Available)
                .Select(p => new PropertyMatchDto
                {
                    PropertyId = p.Id,
                    Kind = PropertyKind.Parking,
                    Name = p.Name,
                    ProjectId = p.ProjectId,
                    ProjectName = p.Project.Name,
                    Price = p.TotalPrice ?? 0,
                    Size = 0
                })
                .ToListAsync();
            results.AddRange(hit);
        }

        // Listings live outside the project stock; they carry their city or address
        // in place of a project name.
        if (kind == null || kind == PropertyKind.Listing)
        {
            // Price uses the actual selling price when it is positive, then the preferred selling
            // price, then 0. ProjectId is left unset, so a preferred-project criterion is never
            // satisfied for a listing.
            var hit = await _listingRepository.GetAll().AsNoTracking()
                .Where(l => l.Availability == ListingAvailabilityType.Available)
                .Select(l => new PropertyMatchDto
                {
                    PropertyId = l.Id,
                    Kind = PropertyKind.Listing,
                    Name = l.Name,
                    ProjectName = l.City != null ? l.City : l.Address,
                    Price = l.ActualSellingPrice > 0 ? l.ActualSellingPrice!.Value : (l.PreferredSellingPrice ?? 0),
                    Size = l.Size,
                    TypeName = l.Type.ToString(),
                    IsNightly = (int)l.Kind == 2
                })
                .ToListAsync();

            // Nightly listings are kept only when the availability service reports them free.
            var nightlyIds = hit.Where(c => c.IsNightly).Select(c => c.PropertyId).ToList();
            if (nightlyIds.Count > 0)
            {
                // One call covers all nightly ids. A nightly listing missing from the returned map
                // is dropped, while non-nightly listings are always kept.
                var states = await _availability.AtAsync(nightlyIds);
                hit = hit.Where(c => !c.IsNightly
                    || (states.TryGetValue(c.PropertyId, out var state) && state.IsFree)).ToList();
            }

            results.AddRange(hit);
        }

        return results;
    }

    // Scores one property against the client's criteria, or returns null when the
    // property is a hard mismatch. Scoring only counts the criteria that were filled in.
    private static PropertyMatchDto? Score(PropertyMatchDto property, MatchCriteriaDto criteria)
    {
        // Builds a fresh DTO so reasons and flags are not written onto the shared loaded item,
        // which is reused across clients. IsNightly is not copied.
        var dto = new PropertyMatchDto
        {
            PropertyId = property.PropertyId,
            Kind = property.Kind,
            Name = property.Name,
            ProjectId = property.ProjectId,
            ProjectName = property.ProjectName,
            Price = property.Price,
            Size = property.Size,
            TypeName = property.TypeName
        };

        // scored counts the criteria applied and satisfied counts those met; the score is their
        // ratio.
        var scored = 0;
        var satisfied = 0;

        // A null or non-positive maximum is ignored. Example: with a budget of 200000 the ceiling
        // is 220000. A price of 210000 is kept as a stretch that counts as scored but not
        // satisfied, and 230000 returns null.
        if (criteria.BudgetMax is { } budget && budget > 0)
        {
            scored++;
            var ceiling = budget * (1 + StretchTolerance);
            if (property.Price > ceiling)
            {
                return null;
            }

            if (property.Price <= budget)
            {
                satisfied++;
                dto.IsWithinBudget = true;
                dto.Reasons.Add("WithinBudget");
            }
            else
            {
                dto.IsStretch = true;
                dto.Reasons.Add("SlightlyOverBudget");
            }
        }

        // A price under the minimum only lowers the score; it never disqualifies.
        if (criteria.BudgetMin is { } floor && floor > 0)
        {
            scored++;
            if (property.Price >= floor)
            {
                satisfied++;
            }
            else
            {
                dto.Reasons.Add("BelowBudgetRange");
            }
        }

        // For any non-parking kind, a size below the minimum disqualifies the unit outright.
        if (criteria.MinSize is { } size && size > 0)
        {
            scored++;
            // Parkings carry no size, so the size criterion is not counted for them.
            if (property.Kind != PropertyKind.Parking && property.Size >= size)
            {
                satisfied++;
                dto.Reasons.Add("MeetsSize");
            }
            else if (property.Kind == PropertyKind.Parking)
            {
                // Undoes the increment above, so the size criterion does not count at all for a
                // parking.
                scored--;
            }
            else
            {
                return null;
            }
        }

        // No emptiness check applies here, so any set kind counts as a criterion.
        if (criteria.PreferredPropertyKind is { } preferredKind)
        {
            scored++;
            if (property.Kind == preferredKind)
            {
                satisfied++;
                dto.Reasons.Add("MatchesType");
            }
            else
            {
                // A client asking for a specific property type is rarely interested in
                // other kinds, so a mismatch disqualifies the unit.
                return null;
            }
        }

        // A different project only lowers the score; an empty Guid is treated as no preference.
        if (criteria.PreferredProjectId is { } projectId && projectId != Guid.Empty)
        {
            scored++;
            if (property.ProjectId == projectId)
            {
                satisfied++;
                dto.Reasons.Add("PreferredProject");
            }
            else
            {
                dto.Reasons.Add("DifferentProject");
            }
        }

        // Example: max budget, min budget and project are set, the price fits both and the project
        // differs, so 2 of 3 gives 66.67, rounded to 67. If no criterion counted, for example only
        // MinSize set on a parking, the result is a match with score 0.
        dto.Score = scored == 0 ? 0 : (int)Math.Round(satisfied * 100.0 / scored);
        return dto;
    }
}
