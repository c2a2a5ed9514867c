/*
 * Manages reserve records tied to a property, and optionally to a project and a client, through
 * their life: filtered listing and counting, a detail card, create and update, assignment to one
 * executor, costing, resolution and rejection. The status-changing methods load the reserve
 * through LoadAsync, refuse it once it is no longer open, change it, call SaveChangesAsync, and
 * then post a best-effort event through PostAsync. Reads go through GetAsync and MapAllAsync,
 * which fetch purchase-order number and total in one batched query. Overdue state and age are
 * computed against today's date at mapping time. Assignment, resolution and rejection keep the
 * reserve's linked agenda appointment in step with its planned day.
 */
using CytaVex.Chantier;
using CytaVex.Clients;
using Microsoft.EntityFrameworkCore;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using CytaVex.Infrastructure;
using CytaVex.Projects;
using CytaVex.Purchases;
using CytaVex.Agenda;
using CytaVex.Suppliers;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex;

namespace CytaVex.Sav;

public class ReserveAppService : AppServiceBase, IReserveAppService
{
    /// <summary>
    /// Reserves are loaded through this repository and then changed in place by the mutating
    /// methods, which persist them with _unitOfWork.SaveChangesAsync.
    /// </summary>
    private readonly IRepository<Reserve, Guid> _reserves;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Reception, Guid> _receptions;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IWarrantyRegistryService _warranties;
    private readonly IRepository<Supplier, Guid> _suppliers;
    /// <summary>
    /// Holds the visit appointment linked by Reserve.AgendaEntryId. AssignAsync creates or updates
    /// it, ResolveAsync may delete it, and RejectAsync always deletes it.
    /// </summary>
    private readonly IRepository<CytaVex.Agenda.Agenda, Guid> _agendas;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    /// <summary>
    /// Supplies the number of a new reserve under the key "RES" when SaveAsync creates one.
    /// </summary>
    private readonly INumberSequenceService _numbers;
    /// <summary>
    /// Receives the subject events that PostAsync writes after a change has been saved.
    /// </summary>
    private readonly IPartyInteractionAppService _interactions;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFilesService _files;

    public ReserveAppService(
        IRepository<Reserve, Guid> reserves,
        IRepository<Client, Guid> clients,
        IRepository<Reception, Guid> receptions,
        IRepository<Apartment, Guid> apartments,
        IWarrantyRegistryService warranties,
        IRepository<Supplier, Guid> suppliers,
        IRepository<CytaVex.Agenda.Agenda, Guid> agendas,
        IRepository<PurchaseOrder, Guid> orders,
        INumberSequenceService numbers,
        IPartyInteractionAppService interactions,
        IUnitOfWork unitOfWork,
        IFilesService files,
        CytaVex.Domain.ICurrentUser currentUser,
        CytaVex.Domain.ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _files = files;
        _reserves = reserves;
        _clients = clients;
        _receptions = receptions;
        _apartments = apartments;
        _warranties = warranties;
        _suppliers = suppliers;
        _agendas = agendas;
        _orders = orders;
        _numbers = numbers;
        _interactions = interactions;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<ReserveDto>> GetAsync(ReserveFilterDto filter)
    {
        // The query is read-only. Each filter that has a value narrows it; a null filter adds no
        // condition, so an empty filter returns every reserve the repository exposes.
        var query = _reserves.GetAll().AsNoTracking();
        if (filter.ProjectId is { } project) query = query.Where(r => r.ProjectId == project);
        if (filter.PropertyId is { } property) query = query.Where(r => r.PropertyId == property);
        if (filter.ClientId is { } client) query = query.Where(r => r.ClientId == client);
        if (filter.Status is { } status) query = query.Where(r => r.Status == status);
        if (filter.Severity is { } severity) query = query.Where(r => r.Severity == severity);
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            // The search text and the three searched columns are all lowercased, so " ABC "
            // matches a number "abc-12" as well as "ABC-12".
            var needle = filter.Search.Trim().ToLower();
            query = query.Where(r => r.Description.ToLower().Contains(needle)
                                     || r.PropertyLabel.ToLower().Contains(needle)
                                     || r.Number.ToLower().Contains(needle));
        }

        var rows = await query.ToListAsync();
        var dtos = await MapAllAsync(rows);
        // Overdue is known only after mapping, because Map computes it with IsOverdueOn(today).
        // The OverdueOnly filter therefore runs in memory on the already loaded rows.
        if (filter.OverdueOnly) dtos = dtos.Where(row => row.IsOverdue).ToList();

        // Overdue first, then most severe, then oldest.
        return dtos
            .OrderByDescending(row => row.IsOverdue)
            .ThenByDescending(row => row.Severity)
            .ThenBy(row => row.CreationTime)
            .ToList();
    }

    /// <summary>
    /// Wraps the single reserve in a one-item list so it gets the same order-number and order-cost
    /// lookup as a list page. MapAllAsync returns one dto per input, so index 0 always exists.
    /// </summary>
    public async Task<ReserveDto> GetByIdAsync(Guid id)
    {
        var reserve = await LoadAsync(id);
        return (await MapAllAsync([reserve]))[0];
    }

    /// <summary>
    /// Maps reserves with the purchase-order lookup done once for all DISTINCT order ids
    /// across the whole page, instead of once per row. Any reserve whose order cannot be
    /// found is passed through without order data.
    /// </summary>
    private async Task<List<ReserveDto>> MapAllAsync(List<Reserve> reserves)
    {
        // Only reserves that have a cost order contribute ids, and duplicates are dropped. For
        // example, three reserves where two point at order A and one has none give the list [A]
        // and a single query.
        var orderIds = reserves
            .Where(r => r.CostPurchaseOrderId is not null)
            .Select(r => r.CostPurchaseOrderId!.Value)
            .Distinct()
            .ToList();

        // When no reserve has an order, the database query is skipped and an empty dictionary is
        // used.
        var orders = orderIds.Count == 0
            ? new Dictionary<Guid, (string Number, decimal Total)>()
            : (await _orders.GetAll().AsNoTracking()
                .Include(o => o.Lines)
                .Where(o => orderIds.Contains(o.Id))
                .ToListAsync())
              .ToDictionary(o => o.Id, o => (o.Number, Total: o.TotalInclTax));

        return reserves.Select(reserve =>
        {
            var dto = Map(reserve);
            if (reserve.CostPurchaseOrderId is { } orderId
                && orders.TryGetValue(orderId, out var order))
            {
                dto.OrderNumber = order.Number;
                dto.OrderCost = order.Total;
            }

            return dto;
        }).ToList();
    }

    /// <summary>
    /// The full SAV card — replan records (Replans) and letters (via files).
    /// </summary>
    public async Task<ReserveDetailDto> GetDetailAsync(Guid id)
    {
        // GetByIdAsync throws ReserveNotFound for an unknown id, so the file lookup below only
        // runs for an existing reserve.
        var reserve = await GetByIdAsync(id);
        var files = await _files.GetAllFileByModuleAndId(Module.Reserve, id);
        // Replans come from PlanHistory, which AssignAsync builds as '\n'-joined lines. Blank
        // lines are dropped and entries are trimmed, and a null history gives an empty list.
        // Letters are all files filed under Module.Reserve for this id, newest first.
        return new ReserveDetailDto
        {
            Reserve = reserve,
            Replans = (reserve.PlanHistory ?? string.Empty)
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => new ReserveReplanDto { Text = line }).ToList(),
            Letters = files.OrderByDescending(f => f.CreationTime)
                .Select(f => new DocumentItemDto
                {
                    Id = f.Id, Name = f.Name, FileName = f.FileName, ContentType = f.ContentType,
                    DocumentType = f.DocumentType, Length = f.Length, Version = f.Version,
                    CreationTime = f.CreationTime, Module = f.Module, ModuleId = f.ModuleId, Url = f.Url,
                }).ToList(),
        };
    }

    /// <summary>The field confirmation. Works at any stage — a repair can be costed later.</summary>
    public async Task<ReserveDto> SetActualCostAsync(Guid id, decimal? actualCost)
    {
        var reserve = await LoadAsync(id);
        // A rejected reserve cannot be costed, but an open or resolved one can. Passing null
        // clears the cost.
        if (reserve.Status == ReserveStatus.Rejected)
        {
            throw new AppException("ReserveRejectedHasNoCost");
        }

        // Only negative values are refused here: with the pattern "is < 0", a null cost passes and
        // so does zero.
        if (actualCost is < 0)
        {
            throw new AppException("ReserveCostNotANumber");
        }

        reserve.ActualCost = actualCost;
        await _unitOfWork.SaveChangesAsync();
        return await GetByIdAsync(id);
    }

    /// <summary>The 'before' shot. Attached after opening, like a resolution photo.</summary>
    public async Task<ReserveDto> AttachBeforePhotoAsync(Guid id, Guid photoId)
    {
        var reserve = await LoadAsync(id);
        // Only an open reserve takes a before photo. The photo id is stored as given and is not
        // checked against any file.
        if (!reserve.IsOpen)
        {
            throw new AppException("ReserveClosedIsImmutable");
        }

        reserve.BeforePhotoId = photoId;
        await _unitOfWork.SaveChangesAsync();
        return await GetByIdAsync(id);
    }

    /// <summary>The project's SAV counts and costs, in one call.</summary>
    public async Task<ProjectSavSummaryDto> GetProjectSavSummaryAsync(Guid projectId)
    {
        // Uses GetAsync, so the counts cover every status of the project, and the costs come from
        // the mapped rows.
        var rows = await GetAsync(new ReserveFilterDto { ProjectId = projectId });
        // Rejected reserves are counted in Total and Rejected but excluded from both cost sums and
        // from WithoutActualCost. A missing cost counts as 0 in the sums.
        var notRejected = rows.Where(r => r.Status != ReserveStatus.Rejected).ToList();

        return new ProjectSavSummaryDto
        {
            Total = rows.Count,
            Open = rows.Count(r => r.IsOpen),
            Resolved = rows.Count(r => r.Status == ReserveStatus.Resolved),
            Rejected = rows.Count(r => r.Status == ReserveStatus.Rejected),
            ProvisionalCost = notRejected.Sum(r => r.ProvisionalCost ?? 0),
            ActualCost = notRejected.Sum(r => r.EffectiveActualCost ?? 0),
            WithoutActualCost = notRejected.Count(r => r.EffectiveActualCost is null),
        };
    }

    /// <summary>
    /// The properties of the project that have resolved reserves, grouped by property with
    /// the first non-blank label and the number of resolved reserves, ordered by label.
    /// </summary>
    public async Task<List<ReserveScopeDto>> GetResolvedScopesAsync(Guid projectId)
    {
        var rows = await _reserves.GetAll()
            .AsNoTracking()
            .Where(r => r.ProjectId == projectId && r.Status == ReserveStatus.Resolved)
            .Select(r => new { r.PropertyId, r.PropertyLabel })
            .ToListAsync();

        // The label is the first non-blank PropertyLabel in the order the rows were returned, or
        // an empty string when all of them are blank. Empty labels therefore sort first.
        return rows.GroupBy(r => r.PropertyId)
            .Select(g => new ReserveScopeDto
            {
                PropertyId = g.Key,
                Label = g.Select(r => r.PropertyLabel).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? string.Empty,
                ResolvedCount = g.Count(),
            })
            .OrderBy(s => s.Label)
            .ToList();
    }

    /// <summary>
    /// Creates or updates a reserve on one property. Closed reserves are immutable.
    /// </summary>
    public async Task<ReserveDto> SaveAsync(SaveReserveDto input)
    {
        // Validation runs before anything is loaded, so a blank description or an empty PropertyId
        // fails for a new reserve and for an existing one alike.
        if (string.IsNullOrWhiteSpace(input.Description))
        {
            throw new AppException("ReserveNeedsDescription");
        }

        if (input.PropertyId == Guid.Empty)
        {
            throw new AppException("ReserveNeedsProperty");
        }

        // An empty Guid id means "create"; any other id loads the existing reserve. An unknown id
        // also gives null here and falls through to the create branch below.
        var reserve = input.Id == Guid.Empty
            ? null
            : await _reserves.FirstOrDefaultAsync(r => r.Id == input.Id);

        ConcurrencyArming.ArmFor(_reserves, reserve, input);
        // Matches only an existing reserve that is no longer open. A null reserve, meaning a new
        // one, passes this check.
        if (reserve is { IsOpen: false })
        {
            throw new AppException("ReserveClosedIsImmutable");
        }

        if (reserve is null)
        {
            // New reserves take the current company, defaulting to Guid.Empty when there is none,
            // and a fresh "RES" number. They are waived when the project has no signed reception.
            // A null ProjectId counts as not received, so such a reserve starts waived.
            reserve = new Reserve
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                Number = await _numbers.NextAsync("RES"),
                PropertyId = input.PropertyId,
                ProjectId = input.ProjectId,
                IsWaived = !await HasProvisionalReceptionAsync(input.ProjectId),
            };
            await _reserves.InsertAsync(reserve);
        }

        // The fields below are overwritten on both create and update. PropertyId, by contrast, is
        // set only at creation and is not changed by a later save.
        reserve.PropertyLabel = input.PropertyLabel;
        reserve.Description = input.Description.Trim();
        reserve.Location = string.IsNullOrWhiteSpace(input.Location) ? null : input.Location.Trim();
        reserve.Severity = input.Severity;
        reserve.ClientId = input.ClientId;
        reserve.InvokedWarrantyKind = input.InvokedWarrantyKind;
        reserve.ProjectId = input.ProjectId;
        // The waiver is recomputed on every save, so it follows the project's reception state at
        // the time of the latest save, not at creation.
        reserve.IsWaived = !await HasProvisionalReceptionAsync(reserve.ProjectId);
        // The declaration date decides the warranty: today for a new reserve,
        // the creation date for an existing one.
        var declaredOn = input.Id == Guid.Empty ? DateTime.Today : reserve.CreationTime.Date;
        // The reserve is marked out of warranty only when a warranty kind and a project are both
        // set and the registry answers false for the declaration date. With either value missing,
        // the flag is false.
        reserve.IsOutOfWarranty = input.InvokedWarrantyKind is { } invoked
                                  && reserve.ProjectId is { } project
                                  && await _warranties.IsCoveredAsync(project, invoked, declaredOn) == false;
        // The client name is refreshed only when a client id is given. An unknown client blanks
        // the name; with no client id, the previous name is kept.
        if (input.ClientId is { } clientId)
        {
            var holder = await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId);
            reserve.ClientName = holder is null ? string.Empty : $"{holder.FirstName} {holder.LastName}".Trim();
        }

        await _unitOfWork.SaveChangesAsync();

        // Only a creation posts an event, and it does so after the save succeeds, so the reserve
        // already exists when the event is logged.
        if (input.Id == Guid.Empty)
        {
            await PostAsync(reserve, "ReserveOpenedEvent");
        }

        return Map(reserve);
    }

    /// <summary>
    /// Keeps one agenda appointment per reserve, reused across replans.
    /// </summary>
    private async Task SyncAgendaAsync(Reserve reserve)
    {
        CytaVex.Agenda.Agenda? agenda = null;
        if (reserve.AgendaEntryId is { } existing)
        {
            agenda = await _agendas.GetAll().FirstOrDefaultAsync(entry => entry.Id == existing);
        }

        if (agenda is null)
        {
            agenda = new CytaVex.Agenda.Agenda { Id = Guid.NewGuid() };
            await _agendas.InsertAsync(agenda);
            reserve.AgendaEntryId = agenda.Id;
        }

        var day = reserve.PlannedDate ?? DateTime.Today;
        agenda.BeginTime = day.AddHours(9);
        agenda.EndTime = day.AddHours(10);
        agenda.AgendaType = AgendaType.MeetingAppointment;
        agenda.ClientId = reserve.ClientId;
        agenda.Description = $"SAV {reserve.Number} — {reserve.PropertyLabel}";
        agenda.SetCarrier(null);
    }

    /// <summary>
    /// The resolution needs a note, and a photo for an urgent reserve. An appointment planned
    /// after the resolution date is removed.
    /// </summary>
    /// <summary>
    /// Gives the reserve to one executor — a supplier or an internal team, not both — with its
    /// planned day and provisional cost. Moving an already planned day counts as a replanning,
    /// kept in the history, and the appointment of the visit follows the planned day.
    /// </summary>
    public async Task<ReserveDto> AssignAsync(AssignReserveDto input)
    {
        // Assignment is refused once the reserve is no longer open. Re-assigning an already
        // assigned reserve is allowed and overwrites the executor.
        var reserve = await LoadAsync(input.ReserveId);
        if (!reserve.IsOpen)
        {
            throw new AppException("ReserveClosedIsImmutable");
        }
        var team = string.IsNullOrWhiteSpace(input.Team) ? null : input.Team.Trim();
        // Throws when both executors are missing or both are given. For example, a supplier id
        // with team "  " passes because the team becomes null, while a supplier id with team
        // "Paint" fails.
        if (input.SupplierId is null == (team is null))
        {
            throw new AppException("ReserveNeedsOneExecutor");
        }

        reserve.AssignedSupplierId = input.SupplierId;
        // The supplier name is copied from the supplier's CompanyName. An unknown supplier id
        // throws SupplierNotFound before anything is saved.
        reserve.AssignedSupplierName = input.SupplierId is { } supplierId
            ? await _suppliers.GetAll().AsNoTracking().Where(s => s.Id == supplierId).Select(s => s.CompanyName).FirstOrDefaultAsync()
              ?? throw new AppException("SupplierNotFound")
            : null;
        reserve.AssignedTeam = team;
        reserve.ProvisionalCost = input.ProvisionalCost;
        reserve.CostPurchaseOrderId = input.CostPurchaseOrderId;

        var planned = input.PlannedDate?.Date;
        // A replanning is counted only when both the old and the new day exist and differ by date.
        // Setting a first day, keeping the same day or clearing the day adds no history line.
        if (reserve.PlannedDate is { } previous && planned is { } next && previous.Date != next)
        {
            reserve.ReplanCount++;
            var line = $"{previous:dd/MM/yyyy} → {next:dd/MM/yyyy}";
            // Lines take the form "previous → next" with dd/MM/yyyy dates, joined by '\n';
            // GetDetailAsync splits them back on the same character.
            reserve.PlanHistory = string.IsNullOrEmpty(reserve.PlanHistory) ? line : reserve.PlanHistory + "\n" + line;
        }
        // A null PlannedDate in the input clears the planned day. The existing agenda entry is
        // then left untouched, because the block below runs only with a day.
        reserve.PlannedDate = planned;
        reserve.Status = ReserveStatus.Assigned;

        if (planned is { } day)
        {
            // The linked entry is reused when it still exists. Otherwise a new SAV entry is
            // created and linked, so a reserve keeps one appointment across replans.
            var entry = reserve.AgendaEntryId is { } entryId
                ? await _agendas.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == entryId)
                : null;
            if (entry is null)
            {
                entry = new CytaVex.Agenda.Agenda
                {
                    Id = Guid.NewGuid(),
                    CompanyId = reserve.CompanyId,
                    AgendaType = CytaVex.Agenda.AgendaType.SAV,
                    ClientId = reserve.ClientId,
                    ProjectId = reserve.ProjectId,
                };
                await _agendas.InsertAsync(entry);
                reserve.AgendaEntryId = entry.Id;
            }
            entry.Title = $"SAV {reserve.Number} — {reserve.PropertyLabel}";
            entry.Description = reserve.Description;
            entry.Location = reserve.Location;
            // The appointment is a one-hour slot from 09:00 to 10:00 on the planned day.
            entry.BeginTime = day.AddHours(9);
            entry.EndTime = day.AddHours(10);
        }

        await _unitOfWork.SaveChangesAsync();
        // The event is posted after the save, so a logging failure cannot undo the assignment.
        await PostAsync(reserve, "ReserveAssignedEvent");
        return Map(reserve);
    }

    public async Task<ReserveDto> ResolveAsync(
        Guid id,
        DateTime resolvedDate,
        string note,
        Guid? photoId = null)
    {
        var reserve = await LoadAsync(id);
        if (!reserve.IsOpen)
        {
            // A closed reserve is immutable.
            throw new AppException("ReserveClosedIsImmutable");
        }
        if (string.IsNullOrWhiteSpace(note))
        {
            throw new AppException("ReserveResolutionNeedsNote");
        }
        // Only an urgent reserve needs a resolution photo; for other severities photoId may be
        // null.
        if (reserve.Severity == ReserveSeverity.Urgent && photoId is null)
        {
            throw new AppException("ReserveUrgentNeedsPhoto");
        }

        // Only the date part is kept, and any resolved date is accepted. Nothing here compares it
        // with the creation date or the planned day.
        reserve.ResolvedDate = resolvedDate.Date;
        reserve.ResolutionNote = note.Trim();
        reserve.ResolutionPhotoId = photoId;
        reserve.Status = ReserveStatus.Resolved;

        // Resolved before the planned day: the appointment is no longer needed.
        if (reserve.AgendaEntryId is { } plannedEntryId)
        {
            var planned = await _agendas.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == plannedEntryId);
            // The appointment is deleted only when its day falls after the resolution day. An
            // appointment on the resolution day or earlier stays linked.
            if (planned is not null && planned.BeginTime.Date > resolvedDate.Date)
            {
                await _agendas.DeleteAsync(planned);
                reserve.AgendaEntryId = null;
            }
        }

        await _unitOfWork.SaveChangesAsync();

        await PostAsync(reserve, "ReserveResolvedEvent");
        return Map(reserve);
    }

    public async Task<ReserveDto> RejectAsync(Guid id, string reason)
    {
        var reserve = await LoadAsync(id);
        if (!reserve.IsOpen)
        {
            throw new AppException("ReserveClosedIsImmutable");
        }
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("ReserveRejectionNeedsReason");
        }

        reserve.RejectionReason = reason.Trim();
        // RejectedAt keeps the local time of day, unlike the resolved date, which is stored as a
        // date only.
        reserve.RejectedAt = DateTime.Now;
        reserve.Status = ReserveStatus.Rejected;
        // A rejection always removes the appointment. The link is cleared even when the entry is
        // no longer found.
        if (reserve.AgendaEntryId is { } entryId)
        {
            var entry = await _agendas.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == entryId);
            if (entry is not null) await _agendas.DeleteAsync(entry);
            reserve.AgendaEntryId = null;
        }

        await _unitOfWork.SaveChangesAsync();

        await PostAsync(reserve, "ReserveRejectedEvent");
        return Map(reserve);
    }

    public async Task<ReserveCountDto> CountAsync(ReserveFilterDto filter)
    {
        // Status and OverdueOnly are not forwarded, so Open and Overdue are both counted over
        // reserves of every status that match the remaining filters.
        var rows = await GetAsync(new ReserveFilterDto
        {
            ProjectId = filter.ProjectId,
            PropertyId = filter.PropertyId,
            ClientId = filter.ClientId,
            Severity = filter.Severity,
            Search = filter.Search,
        });

        return new ReserveCountDto
        {
            Open = rows.Count(row => row.IsOpen),
            Overdue = rows.Count(row => row.IsOverdue),
        };
    }

    private async Task PostAsync(Reserve reserve, string subjectKey)
    {
        // Best effort — an SAV event never rolls back a completed resolution.
        try
        {
            // Events are logged against the reserve's property as an apartment subject, with the
            // text "number — description".
            await _interactions.LogSubjectEventAsync(
                ActivitySubjectType.Apartment, reserve.PropertyId,
                subjectKey, $"{reserve.Number} — {reserve.Description}");
        }
        catch (Exception)
        {
            // Logging must not break the real work.
        }
    }

    /// <summary>
    /// The apartments of the project, listed only once the project has a signed
    /// reception; otherwise the list is empty.
    /// </summary>
    public async Task<List<ReceivedUnitDto>> GetReceivedUnitsAsync(Guid projectId)
    {
        // A project without a signed reception, or a null project, yields an empty list without
        // querying apartments.
        if (!await HasProvisionalReceptionAsync(projectId))
        {
            return new List<ReceivedUnitDto>();
        }

        // Apartments belong to the project through their floor's bloc. Each label is "bloc — floor
        // — apartment", and the list is sorted by that label.
        var rows = await _apartments.GetAll().AsNoTracking()
            .Where(a => a.Floor.Bloc.ProjectId == projectId)
            .Select(a => new { a.Id, Bloc = a.Floor.Bloc.Name, Floor = a.Floor.Name, a.Name })
            .ToListAsync();

        return rows.Select(a => new ReceivedUnitDto { Id = a.Id, Label = $"{a.Bloc} — {a.Floor} — {a.Name}" })
            .OrderBy(u => u.Label)
            .ToList();
    }

    private async Task<bool> HasProvisionalReceptionAsync(Guid? projectId)
    {
        if (projectId is null)
        {
            return false;
        }

        // A project counts as received once it has a signed reception.
        return await _receptions.GetAll().AsNoTracking()
            .Where(reception => reception.CarrierId == projectId)
            .AnyAsync(reception => reception.Status == ReceptionStatus.Signed);
    }

    /// <summary>
    /// Throws ReserveNotFound instead of returning null, so callers can use the result without a
    /// null check.
    /// </summary>
    private async Task<Reserve> LoadAsync(Guid id) =>
        await _reserves.FirstOrDefaultAsync(r => r.Id == id)
        ?? throw new AppException("ReserveNotFound");

    /// <summary>
    /// Copies the entity fields to the dto. The order number and order cost are left unset here and
    /// only MapAllAsync fills them.
    /// </summary>
    private static ReserveDto Map(Reserve reserve) => new()
    {
        Id = reserve.Id,
        RowVersion = reserve.RowVersion,
        Number = reserve.Number,
        PropertyId = reserve.PropertyId,
        PropertyLabel = reserve.PropertyLabel,
        ProjectId = reserve.ProjectId,
        ClientId = reserve.ClientId,
        ClientName = reserve.ClientName,
        Description = reserve.Description,
        Location = reserve.Location,
        Severity = reserve.Severity,
        Status = reserve.Status,
        PlannedDate = reserve.PlannedDate,
        AssignedSupplierId = reserve.AssignedSupplierId,
        AssignedSupplierName = reserve.AssignedSupplierName,
        AssignedTeam = reserve.AssignedTeam,
        ProvisionalCost = reserve.ProvisionalCost,
        CostPurchaseOrderId = reserve.CostPurchaseOrderId,
        ActualCost = reserve.ActualCost,
        BeforePhotoId = reserve.BeforePhotoId,
        ReplanCount = reserve.ReplanCount,
        IsReplanFlagged = reserve.IsReplanFlagged,
        PlanHistory = reserve.PlanHistory,
        HasAssignee = reserve.HasAssignee,
        ResolvedDate = reserve.ResolvedDate,
        ResolutionNote = reserve.ResolutionNote,
        ResolutionPhotoId = reserve.ResolutionPhotoId,
        RejectionReason = reserve.RejectionReason,
        IsWaived = reserve.IsWaived,
        InvokedWarrantyKind = reserve.InvokedWarrantyKind,
        IsOutOfWarranty = reserve.IsOutOfWarranty,
        CreationTime = reserve.CreationTime,
        IsOpen = reserve.IsOpen,
        IsOverdue = reserve.IsOverdueOn(DateTime.Today),
        AgeDays = Math.Max(0, (DateTime.Today - reserve.CreationTime.Date).Days),
    };
}
