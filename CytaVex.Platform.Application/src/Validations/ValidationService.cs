using CytaVex.Authorization;
using CytaVex.Authorization.Users;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Validations;

/// <summary>
/// Gates acts of a type behind approval when its enabled rule says so, and records who asked, who
/// decided, when and why. Decisions are only ever made on pending requests, by a user other than
/// the requester who holds the rule's approver role.
/// </summary>
public class ValidationService : IValidationService
{
    /// <summary>Délai au-delà duquel une demande pendante apparaît comme en retard
    /// dans le tableau de bord (affichage uniquement, rien n'est envoyé ni automatisé :
    /// l'envoi d'e-mails est exclu). Suffisamment long pour ne pas souligner
    /// en rouge une demande qu'un approbateur en déplacement trouvera au retour.</summary>
    public static readonly TimeSpan ReminderAge = TimeSpan.FromDays(7);

    private readonly IRepository<ValidationRule, Guid> _rules;
    private readonly IRepository<ValidationRequest, Guid> _requests;
    private readonly IRepository<UserRole> _userRoles;
    private readonly IRepository<User, long> _users;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IValidationDecisionPublisher? _events;

    public ValidationService(IRepository<ValidationRule, Guid> rules,
                             IRepository<ValidationRequest, Guid> requests,
                             IRepository<UserRole> userRoles,
                             IRepository<User, long> users,
                             IUnitOfWork unitOfWork,
                             IValidationDecisionPublisher? events = null)
    {
        _rules = rules;
        _requests = requests;
        _userRoles = userRoles;
        _users = users;
        _unitOfWork = unitOfWork;
        _events = events;
    }

    /// <summary>Pure et synchrone (testable sans base) : faut-il exiger une validation ?
    /// La règle inactive ou absente destine l'acte à l'exécution immédiate — c'est le
    /// comportement historique, donc le défaut sûr pour toutes les données antérieures.</summary>
    public static bool RequiresApproval(ValidationRule? rule, decimal value)
        => rule is { IsEnabled: true } && (rule.AlwaysRequired || value > rule.Threshold);

    /// <summary>
    /// Either runs the act now and stores nothing, or stores a pending request and does not run the
    /// act; the outcome tells the caller which happened. Example: threshold 5000, value 5000 runs
    /// at once because the comparison is strictly greater; 5000.01 becomes a request.
    /// </summary>
    public async Task<ValidationOutcome> SubmitOrExecuteAsync(
        ValidationActType act, decimal value, string summary, Guid? entityId,
        Func<Task> execute)
    {
        // Only an enabled rule is read, so a disabled rule behaves exactly like no rule at all.
        var rule = await _rules.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(r => r.ActType == act && r.IsEnabled);

        if (!RequiresApproval(rule, value))
        {
            // RG-3 — sous le seuil (ou pas de règle active) : l'acte s'exécute
            // immédiatement, rien n'est stocké.
            await execute();
            return new ValidationOutcome { Executed = true };
        }

        var request = new ValidationRequest
        {
            Id = Guid.NewGuid(),
            ActType = act,
            Summary = summary,
            EntityId = entityId,
            Value = value,
            ThresholdAtSubmission = rule!.Threshold,  // instantané au dépôt (RG-5)
            ApproverRoleId = rule.ApproverRoleId,
            RequesterUserId = AppSession.UserId ?? 0
        };

        // The act itself is not executed here; the caller has to act on the approval later, since
        // this service only records and publishes the decision.
        await _requests.InsertAsync(request);
        await _unitOfWork.SaveChangesAsync();

        return new ValidationOutcome { Executed = false, RequestId = request.Id };
    }

    public async Task<Guid?> FindPendingAsync(ValidationActType act, Guid entityId)
        => await On(act, entityId)
            .Where(request => request.Status == ValidationStatus.Pending)
            .Select(request => (Guid?)request.Id)
            .FirstOrDefaultAsync();

    /// <summary>Demandes d'une fiche : le rendu publié porte une signature de
    /// validation ; il faut pouvoir remonter, depuis la fiche, à la demande et à sa trace —
    /// qui l'a demandée, à quel montant à l'époque, seuil alors en vigueur, issue et motif,
    /// rejeux compris.</summary>
    public async Task<List<ValidationRequestDto>> GetForEntityAsync(ValidationActType act, Guid entityId)
    {
        var requests = await On(act, entityId)
            .OrderByDescending(request => request.CreationTime)
            .ToListAsync();
        // Returns early so no user lookup is issued for an entity that never had a request.
        if (requests.Count == 0) return [];

        // Deux personnes à nommer, pas plus : le demandeur et celui qui a décidé.
        var names = await NamesAsync(requests.Select(request => request.RequesterUserId)
            .Concat(requests.Where(request => request.DecidedByUserId.HasValue)
                .Select(request => request.DecidedByUserId!.Value))
            .Distinct().ToList());

        return requests.Select(request => new ValidationRequestDto
        {
            Id = request.Id,
            ActType = request.ActType,
            Summary = request.Summary,
            Value = request.Value,
            ThresholdAtSubmission = request.ThresholdAtSubmission,
            Status = request.Status,
            RequesterUserId = request.RequesterUserId,
            RequesterName = names.GetValueOrDefault(request.RequesterUserId),
            SubmittedAt = request.CreationTime,
            DecidedByUserId = request.DecidedByUserId,
            DecidedByName = request.DecidedByUserId is { } decidedBy ? names.GetValueOrDefault(decidedBy) : null,
            DecidedAt = request.DecidedAt,
            DecisionReason = request.DecisionReason
        }).ToList();
    }

    /// <summary>Identifiant → « Nom + prénom, à défaut le nom d'utilisateur » — la règle
    /// de l'écran « Mes décisions » et de la liste des activités, redite ici pour la
    /// signature de validation de la fiche.</summary>
    private async Task<Dictionary<long, string>> NamesAsync(List<long> userIds)
    {
        if (userIds.Count == 0) return [];

        var rows = await _users.GetAll().AsNoTracking()
            .Where(user => userIds.Contains(user.Id))
            .Select(user => new { user.Id, user.UserName, user.Name, user.Surname })
            .ToListAsync();

        // Example: Name "Anne", Surname "" gives "Anne"; both empty or whitespace falls back to
        // UserName. Ids with no user row are simply absent, so callers get null names.
        return rows.ToDictionary(
            row => row.Id,
            row => string.IsNullOrWhiteSpace(row.Name + row.Surname)
                ? row.UserName
                : (row.Name + " " + row.Surname).Trim());
    }

    public Task ApproveAsync(Guid requestId, string? reason = null)
        => DecideAsync(requestId, ValidationStatus.Approved, reason, requireReason: false);

    public Task RejectAsync(Guid requestId, string reason)
        => DecideAsync(requestId, ValidationStatus.Rejected, reason, requireReason: true);

    /// <summary>
    /// The checks run in a fixed order: missing reason, unknown id, already decided, own act, then
    /// role. Each throws before any field changes, so a refused decision leaves the request
    /// untouched.
    /// </summary>
    private async Task DecideAsync(Guid requestId, ValidationStatus verdict, string? reason,
                                   bool requireReason)
    {
        // RG-4 — un refus doit être motivé ; l'approbation peut l'être.
        if (requireReason && string.IsNullOrWhiteSpace(reason))
            throw new AppException("Un refus doit porter un motif (RG-4).");

        // Read with tracking, unlike the listings, because the same instance is modified and saved
        // below.
        var request = await _requests.GetAll().FirstOrDefaultAsync(r => r.Id == requestId)
            ?? throw new AppException("Demande de validation introuvable.");

        // Décision concurrente (même règle que le scellement d'un inventaire) : un
        // approbateur qui n'a pas rafraîchi sa liste ne redécide pas une demande déjà
        // tranchée — il constate.
        if (request.Status != ValidationStatus.Pending)
            throw new AppException("Cette demande a déjà été décidée.");

        var decider = AppSession.UserId ?? 0;

        // Séparation des tâches (RG-4) : l'auteur d'un acte ne l'approuve pas — même
        // quand ses rôles l'y autoriseraient.
        if (decider == request.RequesterUserId)
            throw new AppException("Vous ne pouvez pas approuver vos propres actes (séparation des tâches).");

        // The role comes from the request, copied at submission, so changing the rule's role later
        // does not move existing requests to another approver.
        if (!await IsCurrentUserInRoleAsync(request.ApproverRoleId))
            throw new AppException("Cette demande requiert un approbateur du rôle configuré dans la règle.");

        request.Status = verdict;
        // An approval with a blank reason stores null rather than whitespace; other reasons are
        // stored trimmed.
        request.DecisionReason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        request.DecidedByUserId = decider;
        request.DecidedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();

        // Published only after the save succeeds, so subscribers never see a decision that was not
        // persisted. The event carries the tracked request itself.
        _events?.Publish(new ValidationDecidedEvent { Request = request });
    }

    public async Task<List<ValidationRequest>> GetPendingForCurrentUserAsync()
    {
        var roleIds = await CurrentUserRoleIdsAsync();
        // Oldest first, so the longest-waiting requests head the approver's list.
        return await _requests.GetAll().AsNoTracking()
            .Where(r => r.Status == ValidationStatus.Pending && roleIds.Contains(r.ApproverRoleId))
            .OrderBy(r => r.CreationTime)
            .ToListAsync();
    }

    public async Task<int> GetPendingCountForCurrentUserAsync()
    {
        var roleIds = await CurrentUserRoleIdsAsync();
        return await _requests.GetAll().AsNoTracking()
            .CountAsync(r => r.Status == ValidationStatus.Pending && roleIds.Contains(r.ApproverRoleId));
    }

    /// <summary>Demandes du demandeur, toutes issues confondues, les plus récentes
    /// d'abord — l'onglet « Mes demandes » liste aussi ce qui attend encore.</summary>
    public async Task<List<ValidationRequest>> GetMineAsync()
    {
        var me = AppSession.UserId ?? 0;
        return await _requests.GetAll().AsNoTracking()
            .Where(r => r.RequesterUserId == me)
            .OrderByDescending(r => r.CreationTime)
            .Take(100)
            .ToListAsync();
    }

    /// <summary>Onglet « Mes demandes » : toutes les demandes de l'utilisateur,
    /// plus récentes d'abord, paginées.</summary>
    public async Task<PagedResultDto<ValidationRequest>> GetMinePagedAsync(
        int skipCount, int maxResultCount)
    {
        var query = Mine();
        var total = await query.CountAsync();
        // ThenBy(Id) makes the order total, so requests sharing a creation time do not shift or
        // repeat between pages.
        var items = await query.OrderByDescending(r => r.CreationTime).ThenBy(r => r.Id)
            .Skip(skipCount).Take(maxResultCount).ToListAsync();
        return new PagedResultDto<ValidationRequest>(total, items);
    }

    /// <summary>Mes demandes décidées depuis un instant donné, les plus récentes
    /// d'abord, pour annoncer les décisions prises entre deux interrogations.</summary>
    public async Task<List<ValidationRequest>> GetMineDecidedSinceAsync(DateTime since)
        => await Mine()
            .Where(r => r.Status != ValidationStatus.Pending
                        && r.DecidedAt != null && r.DecidedAt >= since)
            .OrderByDescending(r => r.DecidedAt)
            .ToListAsync();

    /// <summary>Onglet « Mes décisions » : les demandes tranchées par l'utilisateur,
    /// les plus récentes d'abord (100.5).</summary>
    public async Task<List<ValidationRequest>> GetDecidedByMeAsync()
        => await DecidedByMe()
            .OrderByDescending(r => r.DecidedAt)
            .Take(100)
            .ToListAsync();

    /// <summary>Même partition, toutes les pages « Mes décisions ».</summary>
    public async Task<PagedResultDto<ValidationRequest>> GetDecidedByMePagedAsync(
        int skipCount, int maxResultCount)
    {
        var query = DecidedByMe();
        var total = await query.CountAsync();
        // Same tie-break on Id as in GetMinePagedAsync, for stable pages.
        var items = await query.OrderByDescending(r => r.DecidedAt).ThenBy(r => r.Id)
            .Skip(skipCount).Take(maxResultCount).ToListAsync();
        return new PagedResultDto<ValidationRequest>(total, items);
    }

    /// <summary>Validation groupée : mêmes garde-fous qu'unitairement
    /// – refus motivé (RG-4), séparation des tâches, rôle de l'approbateur — mais toute
    /// la sélection est relue en base et vérifiée AVANT d'écrire la moindre décision :
    /// une seule demande illégale (propre acte, autre rôle) annule le lot entier au lieu
    /// d'en appliquer une partie. Un seul enregistrement, un événement par demande.</summary>
    public Task ApproveBatchAsync(IReadOnlyList<Guid> requestIds, string? reason = null)
        => DecideBatchAsync(requestIds, ValidationStatus.Approved, reason, requireReason: false);

    public Task RejectBatchAsync(IReadOnlyList<Guid> requestIds, string reason)
        => DecideBatchAsync(requestIds, ValidationStatus.Rejected, reason, requireReason: true);

    private async Task DecideBatchAsync(IReadOnlyList<Guid> requestIds, ValidationStatus verdict,
                                        string? reason, bool requireReason)
    {
        // An empty selection is a no-op and does not even enforce the rejection reason.
        if (requestIds.Count == 0) return;
        if (requireReason && string.IsNullOrWhiteSpace(reason))
            throw new AppException("Un refus doit porter un motif (RG-4).");

        var requests = await _requests.GetAll()
            .Where(r => requestIds.Contains(r.Id)).ToListAsync();
        // A count mismatch covers unknown ids and also duplicate ids in the input, because
        // Contains returns each row once. Example: [A, A] yields one row against a count of 2, and
        // the batch is refused.
        if (requests.Count != requestIds.Count)
            throw new AppException("Une des demandes du lot est introuvable — rien n'a été décidé.");
        if (requests.Any(r => r.Status != ValidationStatus.Pending))
            throw new AppException("Une des demandes du lot a déjà été décidée — rien n'a été décidé.");
        // A batch must hold a single act type; mixing types rejects the whole batch before any
        // role check.
        if (requests.Select(r => r.ActType).Distinct().Count() > 1)
            throw new AppException("Un lot ne mélange pas les types de demandes.");

        var decider = AppSession.UserId ?? 0;
        if (requests.Any(r => r.RequesterUserId == decider))
            throw new AppException("Le lot contient un de vos propres actes (séparation des tâches) — rien n'a été décidé.");
        // The role check runs once per distinct role, and each check reloads the user's roles.
        foreach (var approverRole in requests.Select(r => r.ApproverRoleId).Distinct())
            if (!await IsCurrentUserInRoleAsync(approverRole))
                throw new AppException("Une demande du lot requiert un approbateur d'un rôle que vous n'avez pas — rien n'a été décidé.");

        // One timestamp and one reason are shared by the whole batch, so its decisions all show
        // the same instant.
        var decidedAt = DateTime.Now;
        var trimmedReason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        foreach (var request in requests)
        {
            request.Status = verdict;
            request.DecisionReason = trimmedReason;
            request.DecidedByUserId = decider;
            request.DecidedAt = decidedAt;
        }
        // One save for all requests, so the batch is written together or not at all, as far as the
        // unit of work commits atomically.
        await _unitOfWork.SaveChangesAsync();

        foreach (var request in requests)
            _events?.Publish(new ValidationDecidedEvent { Request = request });
    }

    // --- Administration des règles ---

    public Task<List<ValidationRule>> GetRulesAsync()
        => _rules.GetAll().AsNoTracking().OrderBy(r => r.ActType).ToListAsync();

    /// <summary>Crée ou met à jour la règle du type d'acte. Modifier les paramètres
    /// ne touche jamais aux demandes déjà déposées (RG-5 : le seuil y est instantané).</summary>
    public async Task SaveRuleAsync(ValidationActType act, decimal threshold,
                                    bool alwaysRequired, long approverRoleId, bool isEnabled)
    {
        // The lookup ignores IsEnabled, so a disabled rule is updated in place rather than
        // duplicated. At most one rule per act type is assumed, as SubmitOrExecuteAsync takes the
        // first enabled one.
        var rule = await _rules.GetAll().FirstOrDefaultAsync(r => r.ActType == act);
        if (rule is null)
        {
            rule = new ValidationRule { Id = Guid.NewGuid(), ActType = act };
            await _rules.InsertAsync(rule);
        }

        rule.Threshold = threshold;
        rule.AlwaysRequired = alwaysRequired;
        rule.ApproverRoleId = approverRoleId;
        rule.IsEnabled = isEnabled;
        // Requests already filed keep their own threshold and approver role; only new submissions
        // see these values.
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>Pur et synchrone (testable sans base, comme <see cref="RequiresApproval"/>) :
    /// la demande est pendante depuis au moins <see cref="ReminderAge"/>.</summary>
    public static bool IsOverdue(ValidationRequest request, DateTime now)
        => request.Status == ValidationStatus.Pending
           && now - request.CreationTime >= ReminderAge;

    private async Task<List<long>> CurrentUserRoleIdsAsync()
    {
        // With no session user the id is 0, so the roles read are those of user id 0, if any.
        var me = AppSession.UserId ?? 0;
        return await _userRoles.GetAll().AsNoTracking()
            .Where(ur => ur.UserId == me)
            .Select(ur => ur.RoleId)
            .ToListAsync();
    }

    private async Task<bool> IsCurrentUserInRoleAsync(long roleId)
        => (await CurrentUserRoleIdsAsync()).Contains(roleId);

    /// <summary>
    /// Filters on both act type and entity, since the same entity id may carry requests of several
    /// act types.
    /// </summary>
    private IQueryable<ValidationRequest> On(ValidationActType act, Guid entityId)
        => _requests.GetAll().AsNoTracking()
            .Where(request => request.ActType == act && request.EntityId == entityId);

    private IQueryable<ValidationRequest> Mine()
    {
        var me = AppSession.UserId ?? 0;
        return _requests.GetAll().AsNoTracking().Where(r => r.RequesterUserId == me);
    }

    private IQueryable<ValidationRequest> DecidedByMe()
    {
        var me = AppSession.UserId ?? 0;
        return _requests.GetAll().AsNoTracking().Where(r => r.DecidedByUserId == me);
    }
}
