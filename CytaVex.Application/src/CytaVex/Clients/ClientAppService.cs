/*
 * Application service for clients, built on a generic CRUD base. Create and update defer to the
 * base and then resync CRM segmentation tags for the saved client. Read methods mostly query the
 * client repository without change tracking and map entities to DTOs through ObjectMapper. The
 * paged listing combines one shared filter predicate with a static sort-key map and counts before
 * paging. Cashier receipts for a client are loaded and then given unit names and party names by
 * two lookup services. The cancelled-unit methods load a client with one cancelled collection, add
 * or remove a single unit, and persist it through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using CytaVex;
using CytaVex.Clients.Dtos;
using Mapster;
using CytaVex.Projects;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Lists;
using System.Linq.Expressions;
using CytaVex.Crm;
using CytaVex.Projects.Units;

namespace CytaVex.Clients
{
    public class ClientAppService : CrudAppServiceBase<Client, GetClientDto, Guid, CreateClientDto, EditClientDto>, IClientAppService
    {
        private readonly ICrmSegmentationAppService _segmentation;
        private readonly IRepository<EntityAssignment, Guid> _assignments;
        /// <summary>
        /// SubjectType value that marks assignment rows belonging to clients; Filtered compares it
        /// against EntityAssignment.SubjectType when narrowing to one user's clients.
        /// </summary>
        private const string ClientSubject = "client";

        private IRepository<Project, Guid> _projectRepository;
        private IRepository<Apartment, Guid> _apartmentRepository;
        private IRepository<Premise, Guid> _localRepository;
        private IRepository<Parking, Guid> _parkingRepository;
        private IRepository<CytaVex.Cashiers.Cashier, Guid> _cashierRepository;
        /// <summary>
        /// Fills party names on already-mapped receipt DTOs; GetCashiersByClientIdAsync calls it
        /// last, after property names are set.
        /// </summary>
        private readonly ICashierPartyLookupService _parties;
        /// <summary>
        /// Resolves (property kind, property id) pairs to unit names in one batched call, used by
        /// PropertyNamesAsync.
        /// </summary>
        private readonly CytaVex.Projects.Units.IUnitLookupService _units;

        public ClientAppService(IRepository<Client, Guid> repository,
            IRepository<Project, Guid> projectRepository,
            IRepository<Apartment, Guid> apartmentRepository,
            IRepository<Premise, Guid> localRepository,
            IRepository<Parking, Guid> parkingRepository,
            IRepository<CytaVex.Cashiers.Cashier, Guid> cashierRepository,
            ICrmSegmentationAppService segmentation,
            IRepository<EntityAssignment, Guid> assignments,
            ICashierPartyLookupService parties,
            CytaVex.Projects.Units.IUnitLookupService units,
            IUnitOfWork unitOfWork,
            ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
        {
            _assignments = assignments;
            _projectRepository = projectRepository;
            _apartmentRepository = apartmentRepository;
            _localRepository = localRepository;
            _parkingRepository = parkingRepository;
            _cashierRepository = cashierRepository;
            _segmentation = segmentation;
            _parties = parties;
            _units = units;
        }

        public override async Task<GetClientDto> CreateAsync(CreateClientDto input)
        {
            // The base create runs first so the returned DTO carries the new Id that tag sync
            // needs; if the base call throws, no sync is attempted.
            var created = await base.CreateAsync(input);
            await _segmentation.SyncClientTagsAsync(created.Id);
            return created;
        }

        public override async Task UpdateAsync(EditClientDto input)
        {
            // Same order as create: the entity is saved before its tags are resynced, using the Id
            // from the input.
            await base.UpdateAsync(input);
            await _segmentation.SyncClientTagsAsync(input.Id);
        }

        public async Task<List<GetClientDto>> GetClientsAsync()
        {
            // Loads every client row into memory with the synchronous ToList, then maps the whole
            // list.
            var entities = Repository.GetAll().AsNoTracking().ToList();
            return ObjectMapper.Map<List<GetClientDto>>(entities);
        }
        public async Task<GetClientDto> GetClientByIdAsync(Guid id)
        {
            // Includes ClientStats so the mapper can fill the stats DTO; an unknown id returns
            // null rather than throwing.
            var client = Repository.GetAll().Include(s => s.ClientStats).AsNoTracking().FirstOrDefault(s => s.Id == id);
            if (client == null)
            {
                return null;
            }
            var mapClient = ObjectMapper.Map<GetClientDto>(client);
            // A client without a stats row still gets a zeroed stats object, so callers can read
            // totals and the progress value without a null check.
            mapClient.ClientStats ??= new ClientStatsDto { TotalPayment = 0, PrograssBar = 0, RestTotalPayment = 0 };
            return mapClient;
        }

        public async Task<List<GetClientDto>> GetAllClientsWithNoIncludeAsync()
        {
            var entities = await Repository.GetAll().AsNoTracking().ToListAsync();
            return ObjectMapper.Map<List<GetClientDto>>(entities);
        }

        public async Task<GetClientDto> GetClientByIdWithDetailsIncludedAsync(Guid id)
        {
            // Cancelled apartments are loaded with their floor, bloc and project chain; cancelled
            // premises and parkings are each included twice, once for their client and once for
            // their project, and EF merges the repeated paths into one graph.
            var clientWithDetails = await Repository.GetAll()
                .Include(s => s.ClientStats).
                Include(s => s.CancelledApartments).ThenInclude(proj => proj.Floor).ThenInclude(fl => fl.Bloc).ThenInclude(fl => fl.Project)
                .Include(s => s.CancelledPremises).ThenInclude(prem => prem.Client)
                .Include(s => s.CancelledPremises).ThenInclude(proj => proj.Project)
                .Include(s => s.CancelledParkings).ThenInclude(proj => proj.Client)
                .Include(s => s.CancelledParkings).ThenInclude(proj => proj.Project)
            .AsNoTracking().FirstOrDefaultAsync(s => s.Id == id);
            return ObjectMapper.Map<GetClientDto>(clientWithDetails);
        }
        public async Task<List<SelectItemDto>> GetShortClientsListAsync()
        {
            // Only the five columns needed for a label are selected in the database; the display
            // name is built in memory after ToListAsync, because ClientNaming.DisplayName runs as
            // C# code. Rows stay ordered by FirstName even when the label shows a legal name.
            return (await Repository.GetAll().AsNoTracking().OrderBy(x => x.FirstName).Select(s => new
            {
                s.Id,
                s.PartyType,
                s.LegalName,
                s.FirstName,
                s.LastName,
            }).ToListAsync()).Select(s => new SelectItemDto { Id = s.Id, Name = ClientNaming.DisplayName(s.PartyType, s.LegalName, s.FirstName, s.LastName) }).ToList();
        }
        /// <summary>
        /// Built once and shared by every call. Each Add pairs a sort name that a request can ask
        /// for with a key selector; FollowUp is the only entry registered through AddNullsLast.
        /// </summary>
        private readonly static SortKeyMap<Client> Order = SortKeyMap<Client>
            .KeyedBy("Added", client => client.Id)
            .DescendingByDefault()
            .Add("Added", client => client.CreationTime)
            .Add("Name", ClientNaming.Ordering)
            .Add("Phone", client => client.Phone)
            .Add("Address", client => client.Address)
            .Add("Status", client => client.Status)
            .AddNullsLast("FollowUp", client => client.NextFollowUpDate);


        public async Task<PagedResultDto<GetClientDto>> GetAllAsync(PagedClientResultRequestDto input)
        {
            // The count is taken on the filtered query before sorting and paging, so totalCount is
            // the full match size. For example, with 53 matches, SkipCount 20 and MaxResultCount
            // 10, the result carries 53 and the ten rows 21 to 30.
            var query = Filtered(input);

            var totalCount = await query.CountAsync();

            // Order.Apply picks the sort from the request; Skip and Take must follow it so pages
            // are cut from a stable order.
            var entities = await Order.Apply(query, input)
                .Skip(input.SkipCount)
                .Take(input.MaxResultCount)
                .ToListAsync();

            return new PagedResultDto<GetClientDto>(
                totalCount,
                ObjectMapper.Map<List<GetClientDto>>(entities)
            );
        }

        /// The client screen's single filter predicate.
        private IQueryable<Client> Filtered(PagedClientResultRequestDto input)
        {
            // Each optional criterion below adds its own Where, so all supplied filters combine
            // with AND; null or blank inputs leave the query untouched.
            var query = Repository.GetAll().AsNoTracking();

            // 'Mine' = assigned to the signed-in user, from our own assignment register.
            if (input.AssignedToUserId is { } mine)
            {
                // The assignment query is nested inside the client predicate. A client passes only
                // when some assignment row has the client subject type, this client's Id and the
                // requested user.
                query = query.Where(c => _assignments.GetAll().Any(a =>
                    a.SubjectType == ClientSubject && a.SubjectId == c.Id && a.UserId == mine));
            }

            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // The keyword is trimmed and lowercased once, and the name, legal name and email
                // columns are lowercased in the predicate for a case-insensitive contains. For
                // example, " Ana " becomes "ana" and matches "Hanan". Phone is compared without
                // lowering.
                var keyword = input.Keyword.Trim().ToLower();

                // FirstName and LastName are used without a null guard, while LegalName, Email and
                // Phone are checked for null first.
                query = query.Where(c =>
                    c.FirstName.ToLower().Contains(keyword) ||
                    c.LastName.ToLower().Contains(keyword) ||
                    (c.LegalName != null && c.LegalName.ToLower().Contains(keyword)) ||
                    (c.Email != null && c.Email.ToLower().Contains(keyword)) ||
                    (c.Phone != null && c.Phone.Contains(keyword)));
            }

            if (input.GroupId is { } groupId)
                query = query.Where(c => c.GroupId == groupId);

            if (input.ProfessionId is { } professionId)
                query = query.Where(c => c.ProfessionId == professionId);

            if (input.TagId is { } tagId)
            {
                // Match the tag id textually within the stored tag list.
                var needle = tagId.ToString();
                query = query.Where(c => c.TagIds != null && c.TagIds.Contains(needle));
            }

            // Lifecycle stage + overdue follow-up.
            if (input.Status is { } status)
                query = query.Where(c => c.Status == status);

            if (input.OnlyOverdueFollowUps)
            {
                // DateTime.Today is the server's local date at midnight, so a follow-up due today
                // is not overdue; only strictly earlier dates count.
                var today = DateTime.Today;
                query = query.Where(c => c.NextFollowUpDate != null && c.NextFollowUpDate < today);
            }

            return query;
        }

        public async Task<int> GetClientsCountAsync()
        {
            // Counts every client through the repository with no filter.
            return await Repository.CountAsync();
        }

        public async Task<int> GetClientsCountAsync(DateTime createdBefore)
        {
            // The comparison is strict, so a client created exactly at createdBefore is not
            // counted.
            return await Repository.GetAll().AsNoTracking().CountAsync(c => c.CreationTime < createdBefore);
        }
        public async Task<List<GetClientDto>> GetClientsBySearchAsync(string searchText, int maxCount = 10)
        {
            // A blank search returns the first maxCount clients ordered by last name, then first
            // name.
            if (string.IsNullOrWhiteSpace(searchText))
            {

                var query = await Repository.GetAll().OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetClientDto>>(query);
            }
            // Unlike Filtered, this search matches only first and last names, never legal name,
            // email or phone.
            searchText = searchText.Trim().ToLower();

            var matches = await Repository.GetAll().AsNoTracking()
                .Where(client => client.FirstName.ToLower().Contains(searchText) || client.LastName.ToLower().Contains(searchText))
                .OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                .Take(maxCount)
                .ToListAsync();
            return ObjectMapper.Map<List<GetClientDto>>(matches);
        }
        public async Task<List<GetClientDto>> GetClientsBySearchAndProjectAsync(string searchText, Guid? projectId, int maxCount = 10)
        {
            // Four branches, chosen by whether the text is blank and whether a project is given.
            // The project filter keeps only clients owning at least one apartment whose floor's
            // bloc belongs to that project; premises and parkings play no part.
            if (string.IsNullOrWhiteSpace(searchText) && projectId.HasValue)
            {
                var query = await Repository.GetAll()
                    .Include(x => x.Apartments)
                        .ThenInclude(x => x.Floor)
                            .ThenInclude(x => x.Bloc)
                     .Where(x => x.Apartments.Any(g => g.Floor.Bloc.ProjectId == projectId))
                    .OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetClientDto>>(query);
            }
            else if (string.IsNullOrWhiteSpace(searchText) && !projectId.HasValue)
            {
                var query = await Repository.GetAll().OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetClientDto>>(query);
            }
            else if (!string.IsNullOrWhiteSpace(searchText) && !projectId.HasValue)
            {
                searchText = searchText.Trim().ToLower();
                var query = await Repository.GetAll().AsNoTracking()
                    .Where(client => client.FirstName.ToLower().Contains(searchText) || client.LastName.ToLower().Contains(searchText))
                    .OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetClientDto>>(query);
            }
            else if (!string.IsNullOrWhiteSpace(searchText) && projectId.HasValue)
            {
                // Both filters apply here; the Include chain also returns each client's apartments
                // with floor and bloc loaded.
                searchText = searchText.Trim().ToLower();
                var query = await Repository.GetAll().AsNoTracking()
                     .Include(x => x.Apartments)
                        .ThenInclude(x => x.Floor)
                            .ThenInclude(x => x.Bloc)
                    .Where(client => client.FirstName.ToLower().Contains(searchText) || client.LastName.ToLower().Contains(searchText))
                    .Where(x => x.Apartments.Any(g => g.Floor.Bloc.ProjectId == projectId)) // <- While search and projectID
                    .OrderBy(client => client.LastName).ThenBy(client => client.FirstName)
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetClientDto>>(query);
            }
            return null;

        }
        public async Task<List<GetCashierDto>> GetCashiersByClientIdAsync(Guid clientId)
        {
            // Returns only receipts not marked removed whose owner is this client, meaning
            // EntityType is Client and EntityId matches, with each receipt's project loaded.
            var cashiers = await _cashierRepository.GetAll()
                .Where(c => !c.IsRemoved)
                .AsNoTracking()
                .Include(c => c.Project)
                .Where(c => c.EntityType == CashierEntityType.Client && c.EntityId == clientId)
                .ToListAsync();

            var result = ObjectMapper.Map<List<GetCashierDto>>(cashiers);

            // Resolve a property name only for the receipts that carry one.
            var propertyNames = await PropertyNamesAsync(result);
            // Receipts that carry a kind and an id but get no name from the lookup show "—";
            // receipts missing either value keep the PropertyName set by the mapper.
            foreach (var receipt in result.Where(r => r.PropertyType != null && r.PropertyId != null))
            {
                receipt.PropertyName = propertyNames.TryGetValue((receipt.PropertyType!.Value, receipt.PropertyId!.Value), out var name)
                    ? name
                    : "—";
            }

            // Party names are written into the same DTO list in place, after property names, so
            // the returned list holds both.
            await _parties.FillNamesAsync(result);

            return result;
        }

        /// Resolves a display name for each distinct (property kind, property id) pair on the given
        /// receipts in a single lookup.
        private async Task<Dictionary<(CashierPropertyType PropertyType, Guid PropertyId), string>> PropertyNamesAsync(IReadOnlyCollection<GetCashierDto> receipts)
        {
            // Distinct collapses repeated pairs, so two receipts for the same parking send one
            // pair to the lookup.
            var wanted = receipts
                .Where(r => r.PropertyType != null && r.PropertyId != null)
                .Select(r => (r.PropertyType!.Value, r.PropertyId!.Value))
                .Distinct()
                .ToList();

            // Returns an empty map without calling the unit lookup when no receipt names a
            // property.
            if (wanted.Count == 0)
            {
                return new Dictionary<(CashierPropertyType, Guid), string>();
            }

            // Keeps only the Name of each returned unit, keyed by the same (kind, id) pair that
            // the caller looks up.
            return (await _units.NameManyAsync(wanted))
                .ToDictionary(unit => unit.Key, unit => unit.Value.Name);
        }

        public async Task AddApartmentToCancelledAsync(Guid clientId, Guid apartmentId)
        {
            // The client is loaded with tracking and with CancelledApartments included, so adding
            // to that collection and calling UpdateAsync persists the link. An unknown client id
            // leaves nothing changed.
            var client = await Repository.GetAll().Include(x => x.CancelledApartments).FirstOrDefaultAsync(x => x.Id == clientId);
            var apartment = await _apartmentRepository.GetAsync(apartmentId);
            if (client != null && apartment != null)
            {
                client.CancelledApartments.Add(apartment);
                await Repository.UpdateAsync(client);
            }
        }

        public async Task RemoveApartmentFromCancelledAsync(Guid clientId, Guid apartmentId)
        {
            var client = await Repository.GetAll().Include(x => x.CancelledApartments).FirstOrDefaultAsync(x => x.Id == clientId);
            // The apartment is looked up in the loaded cancelled list, so an id that is not on the
            // list makes the call a no-op.
            var apartment = client?.CancelledApartments.FirstOrDefault(x => x.Id == apartmentId);
            if (client != null && apartment != null)
            {
                client.CancelledApartments.Remove(apartment);
                await Repository.UpdateAsync(client);
            }
        }

        /// <summary>
        /// Same pattern as the apartment version, applied to CancelledPremises and the premise
        /// repository.
        /// </summary>
        public async Task AddLocalToCancelledAsync(Guid clientId, Guid localId)
        {
            var client = await Repository.GetAll().Include(x => x.CancelledPremises).FirstOrDefaultAsync(x => x.Id == clientId);
            var local = await _localRepository.GetAsync(localId);
            if (client != null && local != null)
            {
                client.CancelledPremises.Add(local);
                await Repository.UpdateAsync(client);
            }
        }

        public async Task RemoveLocalFromCancelledAsync(Guid clientId, Guid localId)
        {
            // Same pattern as removing an apartment: only a premise already in the client's
            // cancelled list is removed.
            var client = await Repository.GetAll().Include(x => x.CancelledPremises).FirstOrDefaultAsync(x => x.Id == clientId);
            var local = client?.CancelledPremises.FirstOrDefault(x => x.Id == localId);
            if (client != null && local != null)
            {
                client.CancelledPremises.Remove(local);
                await Repository.UpdateAsync(client);
            }
        }

        public async Task AddParkingToCancelledAsync(Guid clientId, Guid parkingId)
        {
            // Same pattern again, applied to CancelledParkings and the parking repository.
            var client = await Repository.GetAll().Include(x => x.CancelledParkings).FirstOrDefaultAsync(x => x.Id == clientId);
            var parking = await _parkingRepository.GetAsync(parkingId);
            if (client != null && parking != null)
            {
                client.CancelledParkings.Add(parking);
                await Repository.UpdateAsync(client);
            }
        }


        public async Task RemoveParkingFromCancelledAsync(Guid clientId, Guid parkingId)
        {
            // Only a parking already in the loaded cancelled list is removed; otherwise nothing is
            // saved.
            var client = await Repository.GetAll().Include(x => x.CancelledParkings).FirstOrDefaultAsync(x => x.Id == clientId);
            var parking = client?.CancelledParkings.FirstOrDefault(x => x.Id == parkingId);
            if (client != null && parking != null)
            {
                client.CancelledParkings.Remove(parking);
                await Repository.UpdateAsync(client);
            }
        }
        public async Task<(bool CanDelete, string? DisplayMessage)> CheckIfClientCanBeDeleted(Guid id)
        {
            // All three owned collections are loaded. Apartments are checked first, then premises,
            // then parkings, and only the first blocking reason is returned, as a resource key
            // rather than display text.
            var clientExist = await Repository.GetAll().Include(x => x.Apartments).Include(x => x.Premises).Include(x => x.Parkings).FirstOrDefaultAsync(x => x.Id == id);
            if (clientExist == null)
            {
                // An id with no matching client is reported as deletable.
                return (true, null);
            }
            if (clientExist.Apartments.Count > 0)
            {
                return (false, "YouCannotDeleteThisClientBecauseOfApartment");
            }
            if (clientExist.Premises.Count > 0)
            {
                return (false, "YouCannotDeleteThisClientBecauseOfLocal");
            }
            if (clientExist.Parkings.Count > 0)
            {
                return (false, "YouCannotDeleteThisClientBecauseOfParking");
            }
            return (true, null);
        }
    }
}
