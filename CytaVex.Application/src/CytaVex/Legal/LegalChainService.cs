/*
 * Tracks the legal path of each sold unit as a chain of ordered steps, and keeps a notary address
 * book. Before listing chains, it creates a sale chain for every sold or delivered apartment,
 * premise or parking that has a client and no chain yet. Each change loads the chain and its steps
 * through LoadAsync, checks the chain's status and the step order, saves through the unit of work,
 * and returns MapChainAsync. MapChainAsync works out the current step, its waiting days and the
 * late and critical flags each time it is called. A chain's ApartmentId can name any of the three
 * unit kinds, so name and project lookups try each table in turn.
 */
using Microsoft.EntityFrameworkCore;


using CytaVex.Chantier;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Projects;

namespace CytaVex.Legal;

public partial class LegalChainService(
    IRepository<Notary, Guid> notaries,
    IRepository<LegalChain, Guid> chains,
    IRepository<LegalStep, Guid> steps,
    IRepository<Apartment, Guid> apartments,
    IRepository<Floor, Guid> floors,
    IRepository<Bloc, Guid> blocs,
    IRepository<Premise, Guid> premises,
    IRepository<Parking, Guid> parkings,
    IRepository<Client, Guid> clients,
    IRepository<Reception, Guid> receptions,
    IPartyInteractionAppService interactions,
    IMortgageService mortgages,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), ILegalChainService
{
    /// <summary>
    /// Inactive notaries are left out unless asked for; sorting by name happens in the query, and
    /// mapping to DTOs happens after the rows are loaded.
    /// </summary>
    public async Task<List<NotaryDto>> GetNotariesAsync(bool includeInactive = false) =>
        [.. (await notaries.GetAll()
            .AsNoTracking()
            .Where(notary => includeInactive || notary.IsActive)
            .OrderBy(notary => notary.Name)
            .ToListAsync()).Select(MapNotary)];

    public async Task<NotaryDto> SaveNotaryAsync(NotaryDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Name))
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.NotaryNeedsName));
        }

        // An empty id means creation; a non-empty id that matches no notary is an error, never a
        // silent insert.
        var notary = input.Id == Guid.Empty
            ? null
            : await notaries.FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
                ?? throw new AppException(nameof(CytaVexDomainErrorCodes.NotaryNotFound));

        if (notary is null)
        {
            // A new notary belongs to the current company; every field is then written by the
            // shared assignments below, so creation and update fill the record the same way.
            notary = new Notary { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty };
            await notaries.InsertAsync(notary);
        }

        notary.Name = input.Name.Trim();
        // Optional fields that are blank or whitespace-only are stored as null rather than as
        // empty strings.
        notary.Office = Trimmed(input.Office);
        notary.Phone = Trimmed(input.Phone);
        notary.Email = Trimmed(input.Email);
        notary.IsActive = input.IsActive;

        await unitOfWork.SaveChangesAsync();

        return MapNotary(notary);
    }

    public async Task<List<LegalChainDto>> GetChainsAsync(LegalChainFilterDto? filter = null)
    {
        filter ??= new LegalChainFilterDto();

        // Adoption runs before the query so that newly sold units already appear in this listing,
        // which means this read call can also write new chains and steps.
        await AdoptConfirmedSalesAsync();

        // Without IncludeClosed, only chains in progress or completed are returned; chains closed
        // without outcome are hidden.
        var query = chains.GetAll()
            .AsNoTracking()
            .Include(chain => chain.Steps)
            .Where(chain => filter.IncludeClosed
                || chain.Status == LegalChainStatus.InProgress
                || chain.Status == LegalChainStatus.Completed)
            .ToListAsync();

        var rows = new List<LegalChainDto>();

        // Chains are mapped first because the filters below work on derived values (project,
        // current step, lateness) that only exist in the DTO.
        foreach (var chain in await query)
        {
            rows.Add(await MapChainAsync(chain));
        }

        if (filter.NotaryId is { } notary)
        {
            rows = [.. rows.Where(row => row.NotaryId == notary)];
        }

        if (filter.ProjectId is { } project)
        {
            rows = [.. rows.Where(row => row.ProjectId == project)];
        }

        if (filter.CurrentStep is { } step)
        {
            // A completed chain has no current step, so it never matches a step filter.
            rows = [.. rows.Where(row => row.CurrentStep?.Kind == step)];
        }

        if (filter.LateOnly)
        {
            rows = [.. rows.Where(row => row.IsLate)];
        }

        // Critical chains sort first, then late ones, then by unit name. With a positive
        // threshold, a critical step is also late, so the second key separates late-only rows from
        // on-time ones.
        return [.. rows.OrderByDescending(row => row.IsCritical).ThenByDescending(row => row.IsLate).ThenBy(row => row.ApartmentName)];
    }

    public async Task<LegalChainDto> GetChainAsync(Guid id)
    {
        var chain = await LoadAsync(id);

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> SetNotaryAsync(Guid chainId, Guid? notaryId)
    {
        var chain = await LoadAsync(chainId);

        // Only chains in progress accept a notary change; completed or closed chains keep the
        // notary they had.
        if (chain.Status != LegalChainStatus.InProgress)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainClosed));
        }

        chain.NotaryId = notaryId;
        await unitOfWork.SaveChangesAsync();

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> SetKindAsync(Guid chainId, LegalChainKind kind)
    {
        var chain = await LoadAsync(chainId);

        if (chain.Status != LegalChainStatus.InProgress)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainClosed));
        }

        if (chain.Steps.Any(step => step.IsReached))
        {
            // Le parcours appartient déjà à un vécu réel — on ne réécrit pas
            // l'histoire d'une vente en changeant sa nature après coup.
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainAlreadyStarted));
        }

        // Asking for the kind the chain already has returns it as is, without rebuilding its
        // steps.
        if (chain.Kind == kind)
        {
            return await MapChainAsync(chain);
        }

        chain.Kind = kind;

        // The whole step set is replaced because the first step differs between kinds. The loop
        // runs over a copy of the collection so that deleting rows does not disturb the iteration.
        foreach (var old in chain.Steps.ToList())
        {
            await steps.DeleteAsync(old);
        }

        var fresh = StepsFor(kind, chain);

        foreach (var step in fresh)
        {
            await steps.InsertAsync(step);
        }

        // Replacing the navigation collection makes MapChainAsync see the new steps in this same
        // call.
        chain.Steps = fresh;

        await unitOfWork.SaveChangesAsync();

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> AdvanceAsync(Guid stepId, DateTime date, Guid? attachmentId = null)
    {
        var step = await steps.FirstOrDefaultAsync(candidate => candidate.Id == stepId)
            ?? throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepNotFound));

        var chain = await LoadAsync(step.LegalChainId);

        if (chain.Status != LegalChainStatus.InProgress)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainClosed));
        }

        if (step.IsReached)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepAlreadyReached));
        }

        // Any earlier step still unreached blocks the advance. For example, with steps 1 and 2
        // open, advancing step 3 fails on step 1.
        var predecessor = chain.Steps
            .Where(candidate => candidate.Order < step.Order)
            .OrderBy(candidate => candidate.Order)
            .ToList()
            .FirstOrDefault(candidate => !candidate.IsReached);

        if (predecessor is not null)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepOutOfOrder));
        }

        // The deed step requires an attachment id; other steps may carry one or not.
        if (step.Kind == LegalStepKind.DeedSigned && attachmentId is null)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalDeedNeedsDocument));
        }

        if (step.Kind == LegalStepKind.Delivery)
        {
            // Delivery requires a validated completion-of-works reception on the unit's project.
            // When the project cannot be resolved, no reception is looked up and delivery is
            // refused.
            var projectId = await ProjectOfAsync(chain.ApartmentId);

            var hasReception = projectId is not null && await receptions.GetAll()
                .AsNoTracking()
                .AnyAsync(reception => reception.CarrierId == projectId
                    && reception.Kind == ReceptionKind.AchevementTravaux
                    && reception.Status == ReceptionStatus.Validated);

            if (!hasReception)
            {
                throw new AppException(nameof(CytaVexDomainErrorCodes.LegalDeliveryNeedsReception));
            }

            // Even with a reception, delivery is refused while the mortgage service reports the
            // unit as encumbered.
            if (await mortgages.IsEncumberedForDeliveryAsync(chain.ApartmentId))
            {
                throw new AppException(nameof(CytaVexDomainErrorCodes.LegalDeliveryEncumbered));
            }
        }

        // Only the date part is kept, so the waiting count in MapChainAsync works in whole days.
        step.ReachedAt = date.Date;
        step.AttachmentId = attachmentId;

        // Once every step is reached, the chain becomes Completed; RevertAsync can reopen it.
        if (chain.Steps.All(candidate => candidate.IsReached))
        {
            chain.Status = LegalChainStatus.Completed;
        }

        // Saving before posting keeps the step reached even when the activity-log call fails.
        await unitOfWork.SaveChangesAsync();
        await PostAsync(chain, step);

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> RevertAsync(Guid stepId)
    {
        var step = await steps.FirstOrDefaultAsync(candidate => candidate.Id == stepId)
            ?? throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepNotFound));

        var chain = await LoadAsync(step.LegalChainId);

        if (!step.IsReached)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepNotReached));
        }

        // Only the latest reached step can be undone: reverting step 2 while step 3 is reached
        // fails with LegalStepNotLast.
        var hasSuccessor = chain.Steps.Any(candidate => candidate.Order > step.Order && candidate.IsReached);

        if (hasSuccessor)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepNotLast));
        }

        // The attachment is cleared as well, so a deed step that is reverted and reached again
        // needs its document again.
        step.ReachedAt = null;
        step.AttachmentId = null;

        // A completed chain reopens when its final step is undone; a chain in any other status
        // keeps that status.
        if (chain.Status == LegalChainStatus.Completed)
        {
            chain.Status = LegalChainStatus.InProgress;
        }

        await unitOfWork.SaveChangesAsync();

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> SetWarnDaysAsync(Guid stepId, int warnDays)
    {
        var step = await steps.FirstOrDefaultAsync(candidate => candidate.Id == stepId)
            ?? throw new AppException(nameof(CytaVexDomainErrorCodes.LegalStepNotFound));

        // The step lookup runs before this check, so an unknown step reports not found even with a
        // bad value. One day is the smallest accepted threshold.
        if (warnDays < 1)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalWarnDaysMustBePositive));
        }

        step.WarnDays = warnDays;
        await unitOfWork.SaveChangesAsync();

        // The chain is reloaded after saving so the returned flags use the new threshold. For
        // example, with 12 days waiting, lowering WarnDays from 15 to 10 makes the step late.
        var chain = await LoadAsync(step.LegalChainId);

        return await MapChainAsync(chain);
    }

    public async Task<LegalChainDto> CloseWithoutOutcomeAsync(Guid chainId, string reason)
    {
        var chain = await LoadAsync(chainId);

        if (chain.Status != LegalChainStatus.InProgress)
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainClosed));
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException(nameof(CytaVexDomainErrorCodes.LegalClosureNeedsReason));
        }

        // The reason is stored trimmed, and the closure time is the server's local clock. Steps
        // keep their reached dates and the unit record is not modified.
        chain.Status = LegalChainStatus.ClosedWithoutOutcome;
        chain.ClosureReason = reason.Trim();
        chain.ClosedAt = DateTime.Now;

        await unitOfWork.SaveChangesAsync();

        return await MapChainAsync(chain);
    }

    private async Task AdoptConfirmedSalesAsync()
    {
        // Les lots vendus ou livrés qui ont un client ; les chantiers existants
        // se ramènent en un seul ensemble — aucune requête par ligne.
        var confirmed = await apartments.GetAll()
            .AsNoTracking()
            .Where(apartment => apartment.ClientId != null
                && (apartment.Status == UnitStatus.Sold
                    || apartment.Status == UnitStatus.Delivered))
            .Select(apartment => new { apartment.Id, ClientId = apartment.ClientId })
            .ToListAsync();

        // Premises and parkings are projected to the same anonymous shape as apartments, which
        // lets AddRange merge all three into one list.
        var premiseRows = await premises.GetAll()
            .AsNoTracking()
            .Where(unit => unit.ClientId != null
                && (unit.Status == UnitStatus.Sold
                    || unit.Status == UnitStatus.Delivered))
            .Select(unit => new { unit.Id, ClientId = unit.ClientId })
            .ToListAsync();
        confirmed.AddRange(premiseRows);

        var parkingRows = await parkings.GetAll()
            .AsNoTracking()
            .Where(unit => unit.ClientId != null
                && (unit.Status == UnitStatus.Sold
                    || unit.Status == UnitStatus.Delivered))
            .Select(unit => new { unit.Id, ClientId = unit.ClientId })
            .ToListAsync();
        confirmed.AddRange(parkingRows);

        // Returning early when there is nothing to adopt skips the save below.
        if (confirmed.Count == 0)
        {
            return;
        }

        // Existing chains count whatever their status, so a unit whose chain was closed without
        // outcome is not adopted again.
        var known = (await chains.GetAll()
            .AsNoTracking()
            .Select(chain => chain.ApartmentId)
            .ToListAsync())
            .ToHashSet();

        var adopted = confirmed.Where(sale => !known.Contains(sale.Id)).ToList();

        if (adopted.Count == 0)
        {
            return;
        }

        foreach (var sale in adopted)
        {
            // Adopted chains always start as sales; SetKindAsync can switch one before its first
            // step is reached. The null-forgiving ClientId relies on the ClientId filter in the
            // queries above.
            var chain = new LegalChain
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                ApartmentId = sale.Id,
                ClientId = sale.ClientId!.Value,
                Kind = LegalChainKind.Vente
            };
            await chains.InsertAsync(chain);

            var generated = StepsFor(chain.Kind, chain);

            foreach (var step in generated)
            {
                await steps.InsertAsync(step);
            }
        }

        // One save commits all new chains and their steps together.
        await unitOfWork.SaveChangesAsync();
    }

    // Un logement remonte au projet par son étage puis son bloc ; un local ou
    // un parking porte directement son projet.
    private async Task<Guid?> ProjectOfAsync(Guid apartmentId)
    {
        // Casting to Guid? makes a missing apartment give null instead of an empty Guid, and that
        // null sends the lookup to premises and then parkings.
        var floorId = await apartments.GetAll()
            .AsNoTracking()
            .Where(apartment => apartment.Id == apartmentId)
            .Select(apartment => (Guid?)apartment.FloorId)
            .FirstOrDefaultAsync();

        if (floorId is null)
        {
            return
                await premises.GetAll()
                    .AsNoTracking()
                    .Where(unit => unit.Id == apartmentId)
                    .Select(unit => (Guid?)unit.ProjectId)
                    .FirstOrDefaultAsync()
                ?? await parkings.GetAll()
                    .AsNoTracking()
                    .Where(unit => unit.Id == apartmentId)
                    .Select(unit => (Guid?)unit.ProjectId)
                    .FirstOrDefaultAsync();
        }

        var blocId = await floors.GetAll()
            .AsNoTracking()
            .Where(floor => floor.Id == floorId)
            .Select(floor => (Guid?)floor.BlocId)
            .FirstOrDefaultAsync();

        // A floor id with no matching floor row resolves to no project.
        if (blocId is null)
        {
            return null;
        }

        return await blocs.GetAll()
            .AsNoTracking()
            .Where(bloc => bloc.Id == blocId)
            .Select(bloc => (Guid?)bloc.ProjectId)
            .FirstOrDefaultAsync();
    }

    private async Task PostAsync(LegalChain chain, LegalStep step)
    {
        try
        {
            // The event name is built from the step kind, so DeedSigned gives
            // LegalDeedSignedEvent. Any exception from the log is swallowed, so it never undoes an
            // advance that was already saved.
            await interactions.LogSubjectEventAsync(
                ActivitySubjectType.Vente,
                chain.ApartmentId,
                $"Legal{step.Kind}Event",
                string.Empty);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The chain is loaded with tracking and with its steps, because callers change both before
    /// saving.
    /// </summary>
    private async Task<LegalChain> LoadAsync(Guid id) =>
        await chains.GetAll()
            .Include(chain => chain.Steps)
            .FirstOrDefaultAsync(chain => chain.Id == id)
        ?? throw new AppException(nameof(CytaVexDomainErrorCodes.LegalChainNotFound));

    private async Task<LegalChainDto> MapChainAsync(LegalChain chain)
    {
        // The unit name is looked up in apartments, then premises, then parkings, the same tables
        // that adoption reads; an id found in none gives an empty name.
        var apartmentName = await apartments.GetAll()
            .AsNoTracking()
            .Where(candidate => candidate.Id == chain.ApartmentId)
            .Select(candidate => candidate.Name)
            .FirstOrDefaultAsync()
            ?? await premises.GetAll()
                .AsNoTracking()
                .Where(candidate => candidate.Id == chain.ApartmentId)
                .Select(candidate => candidate.Name)
                .FirstOrDefaultAsync()
            ?? await parkings.GetAll()
                .AsNoTracking()
                .Where(candidate => candidate.Id == chain.ApartmentId)
                .Select(candidate => candidate.Name)
                .FirstOrDefaultAsync();

        // The Trim below removes the joining space when one of the two name parts is empty.
        var clientName = await clients.GetAll()
            .AsNoTracking()
            .Where(candidate => candidate.Id == chain.ClientId)
            .Select(candidate => candidate.FirstName + " " + candidate.LastName)
            .FirstOrDefaultAsync();

        var notaryName = chain.NotaryId is { } notaryId
            ? await notaries.GetAll()
                .AsNoTracking()
                .Where(candidate => candidate.Id == notaryId)
                .Select(candidate => candidate.Name)
                .FirstOrDefaultAsync()
            : null;

        var ordered = chain.Steps
            .OrderBy(step => step.Order)
            .ToList();

        // Only a chain in progress has a current step, namely its first unreached step by Order.
        var current = chain.Status == LegalChainStatus.InProgress
            ? ordered.FirstOrDefault(step => !step.IsReached)
            : null;
        var today = DateTime.Today;

        var steps = ordered.Select(step =>
        {
            var isCurrent = current is not null && step.Id == current.Id;
            // Waiting is counted from the date of the last reached step, or from the chain's
            // creation date when no step is reached yet.
            var referenceDate = isCurrent
                ? ordered.Where(candidate => candidate.IsReached)
                    .Select(candidate => candidate.ReachedAt)
                    .LastOrDefault()
                    ?? chain.CreationTime.Date
                : default;
            // Negative spans, such as a reached date set in the future, count as zero. Example:
            // with WarnDays 10 and the previous step reached 25 days ago, the step has waited 25
            // days and is late (25 > 10) and critical (25 > 20).
            var daysWaiting = isCurrent ? Math.Max(0, (int)(today - referenceDate.Date).TotalDays) : 0;

            return new LegalStepDto
            {
                Id = step.Id,
                Kind = step.Kind,
                Order = step.Order,
                ReachedAt = step.ReachedAt,
                AttachmentId = step.AttachmentId,
                WarnDays = step.WarnDays,
                IsReached = step.IsReached,
                IsCurrent = isCurrent,
                DaysWaiting = daysWaiting,
                IsLate = isCurrent && daysWaiting > step.WarnDays,
                IsCritical = isCurrent && daysWaiting > step.WarnDays * 2
            };
        }).ToList();

        var currentDto = steps.FirstOrDefault(step => step.IsCurrent);

        // The chain-level flags copy those of the current step, so a chain without a current step
        // is never late or critical.
        return new LegalChainDto
        {
            Id = chain.Id,
            ApartmentId = chain.ApartmentId,
            ApartmentName = apartmentName ?? string.Empty,
            ClientId = chain.ClientId,
            ClientName = (clientName ?? string.Empty).Trim(),
            ProjectId = await ProjectOfAsync(chain.ApartmentId),
            NotaryId = chain.NotaryId,
            NotaryName = notaryName,
            Kind = chain.Kind,
            Status = chain.Status,
            ClosureReason = chain.ClosureReason,
            Steps = steps,
            CurrentStep = currentDto,
            IsLate = currentDto?.IsLate ?? false,
            IsCritical = currentDto?.IsCritical ?? false
        };
    }

    /// <summary>
    /// The steps of a new path, none reached: reservation (off plan) or preliminary contract
    /// (completed unit), then the deed, then the handover.
    /// </summary>
    private static List<LegalStep> StepsFor(LegalChainKind kind, LegalChain chain)
    {
        // Any kind other than VendiCompra, Vente included, starts with Compromise. Order is the
        // 1-based position, so Delivery always gets Order 3.
        LegalStepKind[] kinds = kind == LegalChainKind.VendiCompra
            ? [LegalStepKind.Reservation, LegalStepKind.DeedSigned, LegalStepKind.Delivery]
            : [LegalStepKind.Compromise, LegalStepKind.DeedSigned, LegalStepKind.Delivery];
        return kinds.Select((stepKind, index) => new LegalStep
        {
            Id = Guid.NewGuid(),
            CompanyId = chain.CompanyId,
            LegalChainId = chain.Id,
            Kind = stepKind,
            Order = index + 1,
        }).ToList();
    }

    private static NotaryDto MapNotary(Notary notary) => new()
    {
        Id = notary.Id,
        Name = notary.Name,
        Office = notary.Office,
        Phone = notary.Phone,
        Email = notary.Email,
        IsActive = notary.IsActive
    };

    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
