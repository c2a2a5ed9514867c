/*
 * Records and queries CRM interactions for clients and suppliers, and manages their follow-ups,
 * pipeline status and ownership. Every write that touches a follow-up runs the same sequence
 * inside one transaction: save the interaction, sync its client diary entry through the agenda
 * service, then recompute the party's last-interaction and next-follow-up dates. Owners of parties
 * and assignees of follow-ups are held by the assignment service under subject-type strings and
 * are read back in batches. Completing a recurring follow-up inserts a fresh system-generated
 * interaction for the next due date. Returned DTOs are mapped from stored columns, then filled in
 * with assignee ids and user display names.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Authorization.Users;
using CytaVex.Collaboration;
using CytaVex.Crm.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Suppliers;
using CytaVex.Modularity;

namespace CytaVex.Crm;

public partial class PartyInteractionAppService :
    CrudAppServiceBase<PartyInteraction, PartyInteractionDto, Guid, CreatePartyInteractionDto, PartyInteractionDto>,
    IPartyInteractionAppService
{
    /// <summary>
    /// Client and supplier rows are read here for party lookups, status changes and the derived
    /// dates, and are written when any of those change.
    /// </summary>
    private readonly IRepository<Client, Guid> _clientRepository;
    private readonly IRepository<Supplier, Guid> _supplierRepository;
    /// <summary>
    /// Read only to turn user ids into display names for performers and responsible users.
    /// </summary>
    private readonly IRepository<User, long> _userRepository;
    /// <summary>
    /// Diary entries for client follow-ups are created, updated and deleted through this service,
    /// and the created entry's id is stored back on the interaction's AgendaId.
    /// </summary>
    private readonly IAgendaAppService _agendaAppService;
    /// <summary>
    /// Ownership lives outside the interaction rows: each owner is keyed by a subject-type string
    /// plus an id, so a party's owner and a follow-up's assignee are separate records.
    /// </summary>
    private readonly IEntityAssignmentService _assignments;

    /// <summary>An occurrence is never scheduled in the past: a new follow-up
    /// rolls forward until its date lies after today. Bounded so a
    /// pathological recurrence can never produce an unbounded loop.</summary>
    private const int MaxRollForward = 600;

    /// <summary>Assignment subject types for the parties this service owns.</summary>
    private const string ClientSubject = "client";
    /// <summary>
    /// Client and supplier owners sit under different subject strings, so the same Guid never
    /// collides across the two kinds of party.
    /// </summary>
    private const string SupplierSubject = "supplier";
    /// <summary>Assignment subject for an open follow-up task — an existing
    /// <c>PartyInteraction</c> with a <c>FollowUpDate</c>. Id =
    /// <c>PartyInteraction.Id</c>.</summary>
    internal const string FollowUpSubject = "followup";

    /// <summary>
    /// The interaction repository, unit of work, current user and current company are handed to the
    /// base class; the remaining services are kept in fields.
    /// </summary>
    public PartyInteractionAppService(
        IRepository<PartyInteraction, Guid> repository,
        IRepository<Client, Guid> clientRepository,
        IRepository<Supplier, Guid> supplierRepository,
        IRepository<User, long> userRepository,
        IAgendaAppService agendaAppService,
        IEntityAssignmentService assignments,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _clientRepository = clientRepository;
        _supplierRepository = supplierRepository;
        _userRepository = userRepository;
        _agendaAppService = agendaAppService;
        _assignments = assignments;
    }

    /// <summary>
    /// Copies stored columns only; FollowUpAssignedToUserId and PerformedByName come from other
    /// stores and are filled afterwards by HydrateAsync, which is why every method returning these
    /// DTOs calls it after mapping.
    /// </summary>
    private static PartyInteractionDto ToDto(PartyInteraction i) => new()
    {
        Id = i.Id,
        RowVersion = i.RowVersion,
        PartyType = i.PartyType,
        PartyId = i.PartyId,
        Type = i.Type,
        Direction = i.Direction,
        Outcome = i.Outcome,
        Subject = i.Subject,
        Notes = i.Notes,
        OccurredAt = i.OccurredAt,
        DurationMinutes = i.DurationMinutes,
        FollowUpDate = i.FollowUpDate,
        FollowUpNote = i.FollowUpNote,
        FollowUpPriority = i.FollowUpPriority,
        FollowUpRecurrence = i.FollowUpRecurrence,
        PropertyKind = i.PropertyKind,
        PropertyId = i.PropertyId,
        PropertyName = i.PropertyName,
        ViewingFeedback = i.ViewingFeedback,
        IsFollowUpCompleted = i.IsFollowUpCompleted,
        PerformedByUserId = i.PerformedByUserId,
        IsSystemGenerated = i.IsSystemGenerated,
        AttachmentId = i.AttachmentId,
        PreviousStatus = i.PreviousStatus,
        NewStatus = i.NewStatus,
        LastModificationTime = i.LastModificationTime,
    };

    // ---------------------------------------------------------------
    // Activities
    // ---------------------------------------------------------------

    public async Task<List<PartyInteractionDto>> GetTimelineAsync(PartyRef party)
    {
        // Newest first. The party's type picks which foreign key is matched, so a supplier's
        // timeline never shows client rows and the reverse.
        var interactions = await PartyQuery(party)
            .AsNoTracking()
            .OrderByDescending(i => i.OccurredAt)
            .ToListAsync();

        // ConvertAll keeps the newest-first order, and one batched hydration then covers the whole
        // list instead of a lookup per row.
        var dtos = interactions.ConvertAll(ToDto);
        await HydrateAsync(dtos);
        return dtos;
    }

    public async Task<PartyInteractionDto?> GetInteractionAsync(Guid id)
    {
        // Read without tracking since nothing is changed; a missing id returns null rather than
        // throwing, unlike the update methods.
        var interaction = await Repository.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == id);
        if (interaction is null)
        {
            return null;
        }

        var dto = ToDto(interaction);
        await HydrateAsync([dto]);
        return dto;
    }

    public async Task<List<PartyInteractionDto>> GetSubjectTimelineAsync(
        ActivitySubjectType subjectType, Guid subjectId)
    {
        // A property's history also includes the interactions that name it,
        // not only those whose subject it is.
        var namesTheProperty = subjectType == ActivitySubjectType.Property;

        // && binds tighter than ||, so the filter reads (subject type and id match) OR (the
        // subject is a property and PropertyId matches); for any other subject type the second
        // branch is always false.
        var interactions = await Repository.GetAll()
            .AsNoTracking()
            .Where(i => i.SubjectType == subjectType && i.SubjectId == subjectId
                || (namesTheProperty && i.PropertyId == subjectId))
            .OrderByDescending(i => i.OccurredAt)
            .ToListAsync();

        // An interaction is listed once, whichever condition matched it.
        var distinct = interactions
            .GroupBy(i => i.Id)
            .Select(group => group.First())
            .ToList();

        // Mapping and hydration run on the de-duplicated list, so the newest-first order from the
        // query is kept.
        var dtos = distinct.ConvertAll(ToDto);
        await HydrateAsync(dtos);
        return dtos;
    }

    /// <summary>Logs a system-generated event about a subject.</summary>
    public Task LogSubjectEventAsync(
        ActivitySubjectType subjectType, Guid subjectId, string subject, string? notes = null)
        => WriteSubjectAsync(subjectType, subjectId, subject, notes, isSystem: true);

    /// <summary>A human note ABOUT a subject rather than about a party.</summary>
    public async Task<PartyInteractionDto> LogSubjectNoteAsync(
        ActivitySubjectType subjectType, Guid subjectId, string subject, string? notes = null)
    {
        // Only human notes need a title; system events from LogSubjectEventAsync skip this check.
        if (string.IsNullOrWhiteSpace(subject))
        {
            throw new AppException("Une note porte un intitulé.");
        }

        return await WriteSubjectAsync(subjectType, subjectId, subject, notes, isSystem: false);
    }

    private async Task<PartyInteractionDto> WriteSubjectAsync(
        ActivitySubjectType subjectType, Guid subjectId, string subject, string? notes, bool isSystem)
    {
        // Neither ClientId nor SupplierId is set, so the row stays off every party timeline,
        // PartyOf reads it as a client with an empty id, and no diary sync or derived-date
        // recompute follows. The current user is recorded for system events as well as notes.
        var interaction = new PartyInteraction
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            SubjectType = subjectType,
            SubjectId = subjectId,
            Type = InteractionType.Note,
            Direction = InteractionDirection.Outbound,
            Outcome = InteractionOutcome.None,
            Subject = subject.Trim(),
            Notes = notes?.Trim(),
            OccurredAt = DateTime.Now,
            IsSystemGenerated = isSystem,
            PerformedByUserId = CurrentUser.UserId,
        };

        // A single insert with nothing derived from it, so no explicit transaction is opened here.
        await Repository.InsertAsync(interaction);
        await CommitAsync();

        var dto = ToDto(interaction);
        await HydrateAsync([dto]);
        return dto;
    }

    public async Task<PartyInteractionDto> LogAsync(CreatePartyInteractionDto input)
    {
        // Only the id is checked here; an id that matches no row of the given type fails on the
        // party lookup below.
        if (input.Party.Id == Guid.Empty)
        {
            throw new AppException("An interaction must belong to a party.");
        }

        // Exactly one of ClientId and SupplierId is filled, chosen by the party type; the subject
        // fields are copied as given so the row can also appear on a subject timeline.
        var interaction = new PartyInteraction
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            ClientId = input.Party.Type == PartyType.Client ? input.Party.Id : null,
            SupplierId = input.Party.Type == PartyType.Supplier ? input.Party.Id : null,
            Type = input.Type,
            Direction = input.Direction,
            Outcome = input.Outcome,
            Subject = input.Subject,
            Notes = input.Notes,
            OccurredAt = input.OccurredAt,
            DurationMinutes = input.DurationMinutes,
            FollowUpDate = input.FollowUpDate,
            FollowUpNote = input.FollowUpNote,
            FollowUpPriority = input.FollowUpPriority,
            FollowUpRecurrence = input.FollowUpRecurrence,
            PropertyKind = input.PropertyKind,
            PropertyId = input.PropertyId,
            PropertyName = input.PropertyName,
            SubjectType = input.SubjectType,
            SubjectId = input.SubjectId,
            ViewingFeedback = input.ViewingFeedback,
            AttachmentId = input.AttachmentId,
            IsSystemGenerated = input.IsSystemGenerated,
            // Null for a system event; a human's own entry gets the real user id.
            PerformedByUserId = input.IsSystemGenerated ? null : CurrentUser.UserId,
        };

        // The party lookup runs before the transaction opens and throws when the party is missing,
        // so nothing has been inserted by then.
        if (input.Party.Type == PartyType.Client)
        {
            var client = await _clientRepository.GetAll()
                .FirstOrDefaultAsync(c => c.Id == input.Party.Id)
                ?? throw new AppException("Client not found.");

            if (client.Status == ClientStatus.New && !interaction.IsSystemGenerated
                && interaction.Type != InteractionType.Note)
            {
                // A genuine contact advances a new client. System-generated
                // events and plain notes never do.
                client.Status = ClientStatus.Pending;
                await _clientRepository.UpdateAsync(client);
            }
        }
        else
        {
            // The supplier is only loaded to confirm it exists; suppliers get no automatic status
            // change from a contact.
            var supplier = await _supplierRepository.GetAll()
                .FirstOrDefaultAsync(s => s.Id == input.Party.Id)
                ?? throw new AppException("Supplier not found.");
        }

        // The interaction, its diary entry and the party's derived dates
        // move as one.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        // The insert is committed before the assignment, diary and recompute steps so they see the
        // new row, including the recompute's no-tracking query; the outer transaction still lets
        // all of it roll back together.
        await Repository.InsertAsync(interaction);
        await CommitAsync();
        // On create an assignee is written only when one is given; with null the follow-up has no
        // assignee of its own and QueryFollowUpsAsync falls back to the party owner.
        if (input.FollowUpAssignedToUserId is not null)
        {
            await _assignments.SetOwnerAsync(
                FollowUpRef(interaction.Id), input.FollowUpAssignedToUserId);
        }
        // The diary sync may set AgendaId and update the row again; the second CommitAsync saves
        // that together with the recomputed party dates.
        await SyncDiaryEntryAsync(interaction);
        await RecomputeDerivedFieldsAsync(input.Party);
        await CommitAsync();
        await transaction.CommitAsync();

        var dto = ToDto(interaction);
        await HydrateAsync([dto]);
        return dto;
    }

    public async Task<PartyInteractionDto> UpdateInteractionAsync(EditPartyInteractionDto input)
    {
        // Loaded with tracking because the entity is changed in place and then saved.
        var interaction = await Repository.GetAll()
            .FirstOrDefaultAsync(i => i.Id == input.Id)
            ?? throw new AppException("Interaction not found.");
        // System-generated interactions are read-only.
        if (interaction.IsSystemGenerated)
        {
            throw new AppException("InteractionSystemLocked");
        }

        // Only these fields are editable; party columns, subject type and id, and
        // IsSystemGenerated stay as first logged, so the party recomputed below is the one the row
        // already belonged to.
        interaction.Type = input.Type;
        interaction.Direction = input.Direction;
        interaction.Outcome = input.Outcome;
        interaction.Subject = input.Subject;
        interaction.Notes = input.Notes;
        interaction.OccurredAt = input.OccurredAt;
        interaction.DurationMinutes = input.DurationMinutes;
        interaction.FollowUpDate = input.FollowUpDate;
        interaction.FollowUpNote = input.FollowUpNote;
        interaction.FollowUpPriority = input.FollowUpPriority;
        interaction.FollowUpRecurrence = input.FollowUpRecurrence;
        interaction.PropertyKind = input.PropertyKind;
        interaction.PropertyId = input.PropertyId;
        interaction.PropertyName = input.PropertyName;
        interaction.ViewingFeedback = input.ViewingFeedback;
        // Setting the completed flag here removes the diary entry through the sync below, but
        // unlike CompleteFollowUpAsync no next occurrence is scheduled.
        interaction.IsFollowUpCompleted = input.IsFollowUpCompleted;
        interaction.AttachmentId = input.AttachmentId;

        // The interaction, its follow-up owner, its diary entry and the
        // party's derived dates move as one.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        await Repository.UpdateAsync(interaction);
        // Unlike LogAsync, the assignee is always written, so a null in the edit is passed on
        // rather than skipped.
        await _assignments.SetOwnerAsync(
            FollowUpRef(interaction.Id), input.FollowUpAssignedToUserId);
        await CommitAsync();
        await SyncDiaryEntryAsync(interaction);
        await RecomputeDerivedFieldsAsync(PartyOf(interaction));
        await CommitAsync();
        await transaction.CommitAsync();

        var dto = ToDto(interaction);
        await HydrateAsync([dto]);
        return dto;
    }

    public override async Task DeleteAsync(Guid id)
    {
        // A missing id returns quietly, so a repeated delete does nothing.
        var interaction = await Repository.GetAll().FirstOrDefaultAsync(i => i.Id == id);
        if (interaction is null)
        {
            return;
        }

        // The party is read before the row goes, because the recompute after deletion still needs
        // to know whose dates to refresh.
        var party = PartyOf(interaction);

        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        // Deleting a follow-up removes the diary entry it owns.
        interaction.FollowUpDate = null;
        // The sync runs before the delete: with FollowUpDate cleared it deletes any agenda entry
        // the row points to and then updates the row, which must still exist at that point.
        await SyncDiaryEntryAsync(interaction);

        await Repository.DeleteAsync(interaction);
        await CommitAsync();
        // Recompute the derived dates unconditionally, so the party's last
        // interaction never points at the deleted row.
        await RecomputeDerivedFieldsAsync(party);
        await CommitAsync();
        await transaction.CommitAsync();
    }

    /// <summary>
    /// Open follow-ups due by the horizon. Example: called at 15:00 with no dueBefore, the horizon
    /// is that day's midnight plus one day minus one tick, 23:59:59.9999999 the same day, so
    /// follow-ups due later that evening are included.
    /// </summary>
    public Task<List<FollowUpDto>> GetDueFollowUpsAsync(
        DateTime? dueBefore = null, long? assignedToUserId = null, PartyType? partyType = null)
        => QueryFollowUpsAsync(new FollowUpQueryDto
        {
            // Default horizon: end of today.
            DueBefore = dueBefore ?? DateTime.Now.Date.AddDays(1).AddTicks(-1),
            AssignedToUserId = assignedToUserId,
            PartyType = partyType,
            IncludeCompleted = false,
        });

    /// <summary>
    /// A null query object falls back to a new FollowUpQueryDto, so that type's defaults decide
    /// which filters apply.
    /// </summary>
    public Task<List<FollowUpDto>> GetFollowUpsAsync(FollowUpQueryDto input)
        => QueryFollowUpsAsync(input ?? new FollowUpQueryDto());

    /// <summary>
    /// Completed rows are included so a single follow-up can be read whatever its state; null when
    /// the interaction has no follow-up date or does not exist.
    /// </summary>
    public async Task<FollowUpDto?> GetFollowUpAsync(Guid interactionId)
        => (await QueryFollowUpsAsync(new FollowUpQueryDto
        {
            InteractionId = interactionId,
            IncludeCompleted = true,
        })).FirstOrDefault();

    /// <summary>
    /// Follow-ups are interactions that carry a follow-up date. Each row gets its party's name,
    /// phone, status and owner (AssignedToUserId), and the user who must act (ResponsibleUserId:
    /// the follow-up's own assignee, else the party's owner). Ordered by due date.
    /// </summary>
    private async Task<List<FollowUpDto>> QueryFollowUpsAsync(FollowUpQueryDto input)
    {
        // All filters compose into one database query; FollowUpDate != null is what makes an
        // interaction a follow-up at all.
        var query = Repository.GetAll().AsNoTracking().Where(i => i.FollowUpDate != null);
        if (input.InteractionId is { } interactionId) query = query.Where(i => i.Id == interactionId);
        if (!input.IncludeCompleted) query = query.Where(i => !i.IsFollowUpCompleted);
        if (input.DueBefore is { } dueBefore) query = query.Where(i => i.FollowUpDate <= dueBefore);
        // Party type is read from SupplierId alone, matching PartyOf, so the client filter also
        // keeps rows that carry neither id.
        if (input.PartyType == PartyType.Client) query = query.Where(i => i.SupplierId == null);
        if (input.PartyType == PartyType.Supplier) query = query.Where(i => i.SupplierId != null);
        var interactions = await query.OrderBy(i => i.FollowUpDate).ToListAsync();
        if (interactions.Count == 0) return [];

        // Ids are collected once per party so names, phones, statuses and owners load in one query
        // per kind instead of one per row.
        var clientIds = interactions.Where(i => i.SupplierId == null && i.ClientId != null)
            .Select(i => i.ClientId!.Value).Distinct().ToList();
        var supplierIds = interactions.Where(i => i.SupplierId != null)
            .Select(i => i.SupplierId!.Value).Distinct().ToList();
        // Only the columns the row needs are projected, keyed by id for the lookups in the loop.
        var clients = await _clientRepository.GetAll().AsNoTracking()
            .Where(c => clientIds.Contains(c.Id))
            .Select(c => new { c.Id, c.PartyType, c.LegalName, c.FirstName, c.LastName, c.Phone, c.Status })
            .ToDictionaryAsync(c => c.Id);
        var suppliers = await _supplierRepository.GetAll().AsNoTracking()
            .Where(x => supplierIds.Contains(x.Id))
            .Select(x => new { x.Id, x.CompanyName, x.Phone, x.Status })
            .ToDictionaryAsync(x => x.Id);
        // Three ownership lookups: client owners, supplier owners, and each follow-up's own
        // assignee keyed by interaction id.
        var clientOwners = await OwnersAsync(ClientSubject, clientIds);
        var supplierOwners = await OwnersAsync(SupplierSubject, supplierIds);
        var assignees = await OwnersAsync(FollowUpSubject, interactions.Select(i => i.Id).ToList());

        // The clock is read once so every row in one result is judged overdue against the same
        // instant; a completed follow-up is never overdue.
        var now = DateTime.Now;
        var rows = new List<FollowUpDto>();
        foreach (var interaction in interactions)
        {
            var party = PartyOf(interaction);
            var row = new FollowUpDto
            {
                InteractionId = interaction.Id,
                PartyType = party.Type,
                PartyId = party.Id,
                DueDate = interaction.FollowUpDate!.Value,
                Note = interaction.FollowUpNote,
                Subject = interaction.Subject,
                Priority = interaction.FollowUpPriority,
                Recurrence = interaction.FollowUpRecurrence,
                IsSystemGenerated = interaction.IsSystemGenerated,
                IsCompleted = interaction.IsFollowUpCompleted,
                IsOverdue = !interaction.IsFollowUpCompleted && interaction.FollowUpDate < now,
            };
            if (party.Type == PartyType.Supplier)
            {
                // A party missing from the lookup leaves name, phone and status unset; the name is
                // forced to empty below so it is never null.
                if (suppliers.TryGetValue(party.Id, out var supplier))
                {
                    row.PartyName = supplier.CompanyName ?? string.Empty;
                    row.PartyPhone = supplier.Phone;
                    row.Status = (int)supplier.Status;
                }
                row.AssignedToUserId = supplierOwners.TryGetValue(party.Id, out var owner) ? owner : null;
            }
            else
            {
                if (clients.TryGetValue(party.Id, out var client))
                {
                    row.PartyName = ClientNaming.DisplayName(client.PartyType, client.LegalName, client.FirstName, client.LastName);
                    row.PartyPhone = client.Phone;
                    row.Status = (int)client.Status;
                }
                row.AssignedToUserId = clientOwners.TryGetValue(party.Id, out var owner) ? owner : null;
            }
            row.PartyName ??= string.Empty;
            // Example: a follow-up with its own assignee 7 on a client owned by 3 gets
            // ResponsibleUserId 7 and AssignedToUserId 3; with no assignee both are 3; with
            // neither, both stay null.
            row.ResponsibleUserId = assignees.TryGetValue(interaction.Id, out var assignee) ? assignee : row.AssignedToUserId;
            rows.Add(row);
        }

        // This filter runs in memory because the responsible user is only known after merging the
        // ownership lookups. A row matches when the user acts on it or owns its party, so in the
        // example above both user 3 and user 7 see that row.
        if (input.AssignedToUserId is { } userId)
            rows = rows.Where(r => r.ResponsibleUserId == userId || r.AssignedToUserId == userId).ToList();
        // Names are resolved after filtering, so only rows that are returned cost a lookup.
        await ResolveResponsibleNamesAsync(rows);
        return rows;
    }

    /// <summary>Resolves the display name of each row's responsible user:
    /// first and last name, or the user name when both are blank.</summary>
    private async Task ResolveResponsibleNamesAsync(List<FollowUpDto> rows)
    {
        // Distinct ids keep the user query small when one user is responsible for many rows.
        var ids = rows.Where(r => r.ResponsibleUserId.HasValue)
            .Select(r => r.ResponsibleUserId!.Value).Distinct().ToList();
        if (ids.Count == 0) return;
        var names = await _userRepository.GetAll()
            .AsNoTracking()
            .Where(u => ids.Contains(u.Id))
            .Select(u => new { u.Id, u.UserName, u.Name, u.Surname })
            .ToListAsync();
        // Example: Name "Ana" with a null Surname concatenates to "Ana " and trims to "Ana"; when
        // both are blank the user name is used instead.
        var byId = names.ToDictionary(
            n => n.Id,
            n => string.IsNullOrWhiteSpace(n.Name + n.Surname)
                ? n.UserName
                : (n.Name + " " + n.Surname).Trim());
        // A responsible id with no user row gets a null name through GetValueOrDefault.
        foreach (var row in rows.Where(r => r.ResponsibleUserId.HasValue))
            row.ResponsibleName = byId.GetValueOrDefault(row.ResponsibleUserId!.Value);
    }

    public async Task CompleteFollowUpAsync(Guid interactionId)
    {
        // Loaded with tracking because the flag is changed in place.
        var interaction = await Repository.GetAll()
            .FirstOrDefaultAsync(i => i.Id == interactionId)
            ?? throw new AppException("Interaction not found.");

        // The completion flag and its next occurrence move as one.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        // The flag is set and committed first so that the sync, which keeps entries only for open
        // follow-ups, removes the diary entry.
        interaction.IsFollowUpCompleted = true;
        await Repository.UpdateAsync(interaction);
        await CommitAsync();
        // A completed follow-up no longer owns a diary entry.
        await SyncDiaryEntryAsync(interaction);
        // The successor is inserted after the completed row is saved; its open due date then feeds
        // the recompute's next follow-up date.
        await ScheduleNextOccurrenceAsync(interaction);
        await RecomputeDerivedFieldsAsync(PartyOf(interaction));
        await CommitAsync();
        await transaction.CommitAsync();
    }

    public async Task CancelFollowUpAsync(Guid interactionId)
    {
        var interaction = await Repository.GetAll()
            .FirstOrDefaultAsync(i => i.Id == interactionId)
            ?? throw new AppException("Interaction not found.");

        // Clearing the follow-up also removes its diary entry and refreshes
        // the party's next follow-up date.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        // With FollowUpDate null the row drops out of every follow-up query, and resetting the
        // recurrence stops it spawning a next occurrence; the priority and any assignee record are
        // left untouched.
        interaction.FollowUpDate = null;
        interaction.FollowUpNote = null;
        interaction.FollowUpRecurrence = FollowUpRecurrence.None;
        interaction.IsFollowUpCompleted = false;
        await Repository.UpdateAsync(interaction);
        await CommitAsync();
        await SyncDiaryEntryAsync(interaction);
        await RecomputeDerivedFieldsAsync(PartyOf(interaction));
        await CommitAsync();
        await transaction.CommitAsync();
    }

    /// <summary>An occurrence is a FRESH interaction, never a mutation of the
    /// completed one — the completed row stays a faithful record of what was
    /// done, and the next row carries the recurrence forward. Anchored to
    /// the previous DUE DATE (not completion time), rolled forward past today
    /// so recurrence never schedules into the past.</summary>
    private async Task ScheduleNextOccurrenceAsync(PartyInteraction completed)
    {
        // Nothing is scheduled for a non-recurring follow-up or one without a due date.
        if (completed.FollowUpRecurrence == FollowUpRecurrence.None
            || completed.FollowUpDate is not {} previousDue)
        {
            return;
        }

        // A recurrence value that Advance does not handle yields null, and then no successor is
        // created.
        var nextDue = NextOccurrence(previousDue, completed.FollowUpRecurrence);
        if (nextDue is null)
        {
            return;
        }

        // The successor keeps the party columns and follow-up settings and takes the follow-up
        // note as its subject and notes; being system-generated, it does not move
        // LastInteractionAt.
        var follow = new PartyInteraction
        {
            Id = Guid.NewGuid(),
            ClientId = completed.ClientId,
            SupplierId = completed.SupplierId,
            // The same activity type as the original, so a recurring visit
            // stays a visit and a recurring call stays a call.
            Type = completed.Type,
            Direction = InteractionDirection.Outbound,
            Outcome = InteractionOutcome.None,
            Subject = completed.FollowUpNote,
            Notes = completed.FollowUpNote,
            OccurredAt = DateTime.Now,
            FollowUpDate = nextDue,
            FollowUpNote = completed.FollowUpNote,
            FollowUpPriority = completed.FollowUpPriority,
            FollowUpRecurrence = completed.FollowUpRecurrence,
            IsSystemGenerated = true,
        };

        // Committed before the ownership copy and the diary sync, which both refer to the new
        // row's id.
        await Repository.InsertAsync(follow);
        await CommitAsync();

        // A completed follow-up's responsible user carries forward to its
        // successor.
        var prior = await OwnersAsync(FollowUpSubject, [completed.Id]);
        // When the completed follow-up had no assignee of its own, the successor gets none either
        // and falls back to the party owner.
        if (prior.TryGetValue(completed.Id, out var userId))
        {
            await _assignments.SetOwnerAsync(
                FollowUpRef(follow.Id), userId);
        }

        // For a client the successor gets its own new diary entry at the next due date; a
        // supplier's successor gets none.
        await SyncDiaryEntryAsync(follow);
    }

    /// <summary>Next run after <paramref name="previousDue"/> according to
    /// <paramref name="recurrence"/>, rolled FORWARD until it lies after
    /// today (bounded by <see cref="MaxRollForward"/>). Weekly/biweekly add
    /// 7/14 days; monthly/quarterly/yearly advance calendar-wise (Month/Year
    /// clamp to the target month's last day — Jan 31 + 1 month = Feb 28/29).
    /// Null for `FollowUpRecurrence.None`.</summary>
    private static DateTime? NextOccurrence(DateTime previousDue, FollowUpRecurrence recurrence)
    {
        // The first step is always taken from the previous due date, even when that date is still
        // in the future, so the result is at least one period after it.
        var candidate = Advance(previousDue, recurrence);
        if (candidate is not { } next)
        {
            return null;
        }

        // Example, monthly: previous due Jan 31 gives Feb 28 (or 29); if that is today or earlier
        // the loop moves to Mar 28, not Mar 31, because each step starts from the clamped date. A
        // weekly follow-up due ten weeks ago lands one week from today.
        var today = DateTime.Now.Date;
        var guard = 0;
        // Comparison is by date, so a run falling later today still counts as past. The guard caps
        // extra steps at 600; if the date is still not after today by then, it is returned as it
        // stands.
        while (next.Date <= today && guard++ < MaxRollForward)
        {
            // The ! holds because this recurrence already produced a value once and Advance
            // depends only on the recurrence.
            next = Advance(next, recurrence)!.Value;
        }

        return next;
    }

    /// <summary>
    /// Weekly and biweekly are fixed day counts; the others use calendar arithmetic, where
    /// AddMonths and AddYears clamp to the last valid day, so Feb 29 plus one year gives Feb 28.
    /// None and any unlisted value give null.
    /// </summary>
    private static DateTime? Advance(DateTime from, FollowUpRecurrence recurrence) => recurrence switch
    {
        FollowUpRecurrence.Weekly => from.AddDays(7),
        FollowUpRecurrence.Biweekly => from.AddDays(14),
        FollowUpRecurrence.Monthly => from.AddMonths(1),
        FollowUpRecurrence.Quarterly => from.AddMonths(3),
        FollowUpRecurrence.Yearly => from.AddYears(1),
        _ => null,
    };

    public async Task RescheduleFollowUpAsync(Guid interactionId, DateTime newDate)
    {
        var interaction = await Repository.GetAll()
            .FirstOrDefaultAsync(i => i.Id == interactionId)
            ?? throw new AppException("Interaction not found.");

        // Only an open, scheduled follow-up can be moved; a cleared or completed one is rejected
        // before any transaction starts.
        if (!interaction.FollowUpDate.HasValue)
        {
            throw new AppException("This activity has no follow-up to reschedule.");
        }
        if (interaction.IsFollowUpCompleted)
        {
            throw new AppException("This follow-up is already completed.");
        }

        // The date change and its resync move as one.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();
        // Any date is accepted, past ones included; a past date shows as overdue at once in
        // follow-up queries.
        interaction.FollowUpDate = newDate;
        await Repository.UpdateAsync(interaction);
        await CommitAsync();
        // The diary entry follows the new date.
        await SyncDiaryEntryAsync(interaction);
        await RecomputeDerivedFieldsAsync(PartyOf(interaction));
        await CommitAsync();
        await transaction.CommitAsync();
    }

    // ---------------------------------------------------------------
    // Pipeline
    // ---------------------------------------------------------------

    public async Task<List<PipelineStageDto>> GetPipelineAsync(PartyType partyType)
    {
        // Any value other than Client takes the supplier path below.
        if (partyType == PartyType.Client)
        {
            // Grouping runs in the database, so one row comes back per status that has at least
            // one party.
            var counts = await _clientRepository.GetAll()
                .AsNoTracking()
                .GroupBy(c => c.Status)
                .Select(g => new PipelineStageDto
                {
                    PartyType = PartyType.Client,
                    Status = (int)g.Key,
                    Count = g.Count(),
                })
                .ToListAsync();

            // Every declared status is listed in the order Enum.GetValues returns, with a zero
            // count when no party has it; a stored status outside the enum is not reported.
            return Enum.GetValues<ClientStatus>()
                .Select(s => (int)s)
                .Select(stage => counts.FirstOrDefault(c => c.Status == stage)
                    ?? new PipelineStageDto
                    {
                        PartyType = partyType,
                        Status = stage,
                        Count = 0,
                    })
                .ToList();
        }

        var supplierCounts = await _supplierRepository.GetAll()
            .AsNoTracking()
            .GroupBy(s => s.Status)
            .Select(g => new PipelineStageDto
            {
                PartyType = PartyType.Supplier,
                Status = (int)g.Key,
                Count = g.Count(),
            })
            .ToListAsync();

        // Same gap-filling as the client branch, applied to supplier statuses.
        return Enum.GetValues<SupplierStatus>()
            .Select(s => (int)s)
            .Select(stage => supplierCounts.FirstOrDefault(c => c.Status == stage)
                ?? new PipelineStageDto
                {
                    PartyType = partyType,
                    Status = stage,
                    Count = 0,
                })
            .ToList();
    }

    /// <summary>Moves a party through its own lifecycle, logging the change
    /// as a system interaction so the timeline records what happened.
    /// </summary>
    public async Task SetStatusAsync(
        PartyRef party, int status, LossReason lossReason = LossReason.None, string? lossNote = null)
    {
        // The old status is kept for the log row written after either branch.
        int previous;
        if (party.Type == PartyType.Client)
        {
            var client = await _clientRepository.GetAll()
                .FirstOrDefaultAsync(c => c.Id == party.Id)
                ?? throw new AppException("Client not found.");

            previous = (int)client.Status;
            // Setting the current status again writes nothing and logs nothing.
            if (previous == status)
            {
                return;
            }

            client.Status = (ClientStatus)status;
            if (client.Status == ClientStatus.Lost)
            {
                // A loss keeps its reason and note; any other status clears them.
                client.LossReason = lossReason;
                client.LossNote = lossNote;
            }
            else
            {
                client.LossReason = LossReason.None;
                client.LossNote = null;
            }
            await _clientRepository.UpdateAsync(client);
        }
        else
        {
            var supplier = await _supplierRepository.GetAll()
                .FirstOrDefaultAsync(s => s.Id == party.Id)
                ?? throw new AppException("Supplier not found.");

            previous = (int)supplier.Status;
            if (previous == status)
            {
                return;
            }

            // Suppliers carry no loss reason, so lossReason and lossNote are ignored for them.
            supplier.Status = (SupplierStatus)status;
            await _supplierRepository.UpdateAsync(supplier);
        }

        // The log is a system-generated note, so it neither advances a new client nor counts
        // toward LastInteractionAt. It stores the before and after status as raw ints and has no
        // follow-up, so the derived dates need no recompute.
        await Repository.InsertAsync(new PartyInteraction
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            ClientId = party.Type == PartyType.Client ? party.Id : null,
            SupplierId = party.Type == PartyType.Supplier ? party.Id : null,
            Type = InteractionType.Note,
            Direction = InteractionDirection.Outbound,
            OccurredAt = DateTime.Now,
            IsSystemGenerated = true,
            PreviousStatus = previous,
            NewStatus = status,
            PerformedByUserId = CurrentUser.UserId,
        });

        // One commit saves the status change and its log row together.
        await CommitAsync();
    }

    // ---------------------------------------------------------------
    // Ownership
    // ---------------------------------------------------------------

    public Task AssignOwnerAsync(PartyRef party, long? userId)
        => _assignments.SetOwnerAsync(PartySubject(party), userId);

    /// <summary>The assignment subject of a client or supplier.</summary>
    internal static EntityRef PartySubject(PartyRef party) =>
        new(party.Type == PartyType.Client ? ClientSubject : SupplierSubject, party.Id);

    /// <summary>The assignment subject of a follow-up task; a follow-up is
    /// exactly an interaction carrying a schedule, so its id is
    /// <c>PartyInteraction.Id</c>.</summary>
    internal static EntityRef FollowUpRef(Guid interactionId) =>
        new(FollowUpSubject, interactionId);

    /// <summary>
    /// The returned map holds only ids that have an owner; callers treat a missing key as no owner.
    /// </summary>
    private Task<Dictionary<Guid, long>> OwnersAsync(
        string subjectType, List<Guid> ids) =>
        _assignments.GetOwnersAsync(subjectType, ids);

    /// <summary>Reads the party's owner from its assignment; null when no
    /// owner is assigned yet.</summary>
    public async Task<long?> GetOwnerAsync(PartyRef party)
    {
        // The party kind picks the subject string, so a client and a supplier with the same Guid
        // keep separate owners.
        var subject = PartySubject(party);
        var owners = await _assignments.GetOwnersAsync(subject.EntityType, [subject.Id]);
        return owners.TryGetValue(subject.Id, out var userId) ? userId : null;
    }

    /// <summary>The party's current lifecycle status as the underlying
    /// enum's raw int.</summary>
    public async Task<int> GetStatusAsync(PartyRef party)
    {
        // A party that does not exist reads as the enum's default value cast to int rather than
        // raising an error.
        return party.Type == PartyType.Client
            ? (int)await _clientRepository.GetAll().AsNoTracking()
                .Where(c => c.Id == party.Id).Select(c => c.Status).FirstOrDefaultAsync()
            : (int)await _supplierRepository.GetAll().AsNoTracking()
                .Where(s => s.Id == party.Id).Select(s => s.Status).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns an unexecuted query so callers can add no-tracking, ordering or projection before it
    /// runs.
    /// </summary>
    private IQueryable<PartyInteraction> PartyQuery(PartyRef party) =>
        party.Type == PartyType.Supplier
            ? Repository.GetAll().Where(i => i.SupplierId == party.Id)
            : Repository.GetAll().Where(i => i.ClientId == party.Id);

    /// <summary>
    /// Resolves an interaction's party from its party columns: a row with a
    /// supplier belongs to that supplier, any other row is read as a client.
    /// </summary>
    private static PartyRef PartyOf(PartyInteraction interaction) =>
        interaction.SupplierId is { } supplierId
            ? PartyRef.Supplier(supplierId)
            : PartyRef.Client(interaction.ClientId ?? Guid.Empty);

    /// <summary>
    /// Keeps the client's diary entry in step with the interaction: an open
    /// client follow-up has exactly one entry at its due date; anything else
    /// (no follow-up, completed, or a supplier's) has none.
    /// </summary>
    private async Task SyncDiaryEntryAsync(PartyInteraction interaction)
    {
        // Only open client follow-ups become diary entries; a supplier row, a cleared date or a
        // completed flag all lead to removal.
        var asArtifact = interaction.ClientId != null && interaction.FollowUpDate != null
            && interaction.IsFollowUpCompleted == false;
        try
        {
            if (!asArtifact)
            {
                // No longer a diary target: its entry is removed.
                if (interaction.AgendaId is { } agendaId)
                {
                    // AgendaId is cleared only after the delete returns; if the agenda call
                    // throws, the id stays on the row and a later sync tries again.
                    await _agendaAppService.DeleteAsync(agendaId);
                    interaction.AgendaId = null;
                    await Repository.UpdateAsync(interaction);
                }
                return;
            }

            var at = interaction.FollowUpDate!.Value;
            // Example: a follow-up note of only spaces falls back to the interaction's subject as
            // the entry text.
            var content = string.IsNullOrWhiteSpace(interaction.FollowUpNote)
                ? interaction.Subject
                : interaction.FollowUpNote;

            // Update or create: one activity maps to exactly one diary entry.
            if (interaction.AgendaId is { } existing)
            {
                // Each sync rewrites the whole entry as a one-hour slot starting at the due date,
                // so a reschedule moves both its begin and end.
                await _agendaAppService.UpdateAsync(new AgendaDto
                {
                    Id = existing,
                    ClientId = interaction.ClientId,
                    BeginTime = at,
                    EndTime = at.AddHours(1),
                    Description = content,
                    AgendaType = AgendaType.FollowUp,
                });
            }
            else
            {
                var created = await _agendaAppService.CreateAsync(new AgendaDto
                {
                    ClientId = interaction.ClientId,
                    BeginTime = at,
                    EndTime = at.AddHours(1),
                    Description = content,
                    AgendaType = AgendaType.FollowUp,
                });
                // Keeping the new entry's id on the row is what lets later syncs update or delete
                // it instead of creating a second one.
                interaction.AgendaId = created.Id;
                await Repository.UpdateAsync(interaction);
            }
        }
        catch (Exception)
        {
            // Diary synchronization is best-effort; the interaction itself
            // stays saved.
        }
    }

    /// <summary>
    /// Re-derives the party's last interaction date (system events excluded)
    /// and its next open follow-up date, and writes them only when either
    /// changed.
    /// </summary>
    private async Task RecomputeDerivedFieldsAsync(PartyRef party)
    {
        // Reads every interaction of the party from storage, with only the four columns the two
        // dates need.
        var rows = await PartyQuery(party)
            .AsNoTracking()
            .Select(i => new { i.OccurredAt, i.FollowUpDate, i.IsFollowUpCompleted, i.IsSystemGenerated })
            .ToListAsync();

        var human = rows.Where(r => !r.IsSystemGenerated).ToList();
        // Example: human interactions on Mar 1 and Mar 5 plus a system event on Mar 9 give Mar 5;
        // open follow-ups on Apr 2 and Mar 20 plus a completed one on Mar 10 give Mar 20 below.
        DateTime? lastInteractionAt = human.Count != 0 ? human.Max(r => r.OccurredAt) : null;

        var openDates = rows
            .Where(r => r.FollowUpDate.HasValue && !r.IsFollowUpCompleted)
            .Select(r => r.FollowUpDate!.Value)
            .ToList();
        // With no open follow-ups the date becomes null, which clears any earlier value on the
        // party.
        DateTime? nextFollowUpDate = openDates.Count != 0 ? openDates.Min() : null;

        if (party.Type == PartyType.Client)
        {
            var client = await _clientRepository.GetAll()
                .FirstOrDefaultAsync(c => c.Id == party.Id);
            // A party that no longer exists is skipped without error.
            if (client is null)
            {
                return;
            }
            // Comparing first avoids an update when neither date moved.
            if (client.LastInteractionAt == lastInteractionAt
                && client.NextFollowUpDate == nextFollowUpDate)
            {
                return;
            }

            client.LastInteractionAt = lastInteractionAt;
            client.NextFollowUpDate = nextFollowUpDate;
            await _clientRepository.UpdateAsync(client);
        }
        else
        {
            var supplier = await _supplierRepository.GetAll()
                .FirstOrDefaultAsync(s => s.Id == party.Id);
            if (supplier is null)
            {
                return;
            }
            if (supplier.LastInteractionAt == lastInteractionAt
                && supplier.NextFollowUpDate == nextFollowUpDate)
            {
                return;
            }

            supplier.LastInteractionAt = lastInteractionAt;
            supplier.NextFollowUpDate = nextFollowUpDate;
            await _supplierRepository.UpdateAsync(supplier);
        }
    }

    /// <summary>
    /// Both steps fill properties ToDto leaves empty and touch different fields, so their order
    /// does not change the result.
    /// </summary>
    private async Task HydrateAsync(List<PartyInteractionDto> dtos)
    {
        await ResolveFollowUpAssigneesAsync(dtos);
        await ResolveUserNamesAsync(dtos);
    }

    private async Task ResolveFollowUpAssigneesAsync(List<PartyInteractionDto> dtos)
    {
        if (dtos.Count == 0)
        {
            return;
        }

        // One batched lookup covers all DTOs; an interaction without an assignee of its own gets
        // null.
        var owners = await OwnersAsync(FollowUpSubject, dtos.ConvertAll(dto => dto.Id));
        foreach (var dto in dtos)
        {
            dto.FollowUpAssignedToUserId = owners.TryGetValue(dto.Id, out var userId) ? userId : null;
        }
    }

    private async Task ResolveUserNamesAsync(List<PartyInteractionDto> dtos)
    {
        // Distinct ids keep the user query small when one user performed many interactions; rows
        // without a performer keep a null name.
        var userIds = dtos.Where(d => d.PerformedByUserId.HasValue)
            .Select(d => d.PerformedByUserId!.Value).Distinct().ToList();
        if (userIds.Count == 0) return;
        var names = await _userRepository.GetAll()
            .AsNoTracking()
            .Where(u => userIds.Contains(u.Id))
            .Select(u => new { u.Id, u.UserName, u.Name, u.Surname })
            .ToListAsync();
        // Same naming rule as ResolveResponsibleNamesAsync: first and last name trimmed, or the
        // user name when both are blank; an id with no user row gets null.
        var byId = names.ToDictionary(
            n => n.Id,
            n => string.IsNullOrWhiteSpace(n.Name + n.Surname)
                ? n.UserName
                : (n.Name + " " + n.Surname).Trim());
        foreach (var dto in dtos.Where(d => d.PerformedByUserId.HasValue))
            dto.PerformedByName = byId.GetValueOrDefault(dto.PerformedByUserId!.Value);
    }
}
