/*
 * Detects clients that look like the same person and merges one into the other.
 * FindDuplicatesAsync loads every client's contact fields into memory and groups them by
 * normalized phone, then email, then full name, placing each client in at most one group. It then
 * adds counts of interactions, properties, deals, quotes and invoices to each candidate, using
 * batched queries. MergeAsync repoints related records from the duplicate to the kept client,
 * fills the kept client's blank fields and unions their tag lists. It then moves assignments,
 * resyncs segmentation for both clients, soft-deletes the duplicate and logs a system note, saving
 * through one unit-of-work transaction.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using CytaVex.Accounting;
using CytaVex.Agenda;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Projects;
using CytaVex.Sales;

namespace CytaVex.Crm;

/// <summary>
/// Finds and merges duplicate clients, and hands the result to the rest of the
/// CRM through the Activities feed and the segmentation tags.
/// </summary>
/// <remarks>
/// A lead has no unique key, so one person can become two clients, each with their
/// own follow-ups, calls and quotes. Merging repoints that history to the kept client
/// and soft-deletes the duplicate.
/// </remarks>
public class ClientDuplicateAppService : AppServiceBase, IClientDuplicateAppService {
    // A phone's last nine digits identify it, whatever prefix it was typed with.
    private const int SignificantDigits = 9;

    /// <summary>
    /// One repository per table that can reference a client. MergeAsync repoints all of them, and
    /// FindDuplicatesAsync counts some of them for display.
    /// </summary>
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<PartyInteraction, Guid> _interactions;
    private readonly IRepository<EntityAssignment, Guid> _assignments;
    private readonly IRepository<Agenda.Agenda, Guid> _agendas;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IRepository<Deal, Guid> _deals;
    private readonly IRepository<Quote, Guid> _quotes;
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<EmailCampaignRecipient, Guid> _recipients;
    private readonly ICrmSegmentationAppService _segmentation;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>Creates the app service.</summary>
    public ClientDuplicateAppService(IRepository<Client, Guid> clients,
                                     IRepository<PartyInteraction, Guid> interactions,
                                     IRepository<EntityAssignment, Guid> assignments,
                                     IRepository<Agenda.Agenda, Guid> agendas,
                                     IRepository<Apartment, Guid> apartments,
                                     IRepository<Premise, Guid> premises,
                                     IRepository<Parking, Guid> parkings,
                                     IRepository<Listing, Guid> listings,
                                     IRepository<Cashier, Guid> cashiers,
                                     IRepository<Deal, Guid> deals,
                                     IRepository<Quote, Guid> quotes,
                                     IRepository<Invoice, Guid> invoices,
                                     IRepository<EmailCampaignRecipient, Guid> recipients,
                                     ICrmSegmentationAppService segmentation,
                                     IUnitOfWork unitOfWork,
                                     ICurrentUser currentUser,
                                     ICurrentCompany currentCompany)
        : base(currentUser, currentCompany) {
        _clients = clients;
        _interactions = interactions;
        _assignments = assignments;
        _agendas = agendas;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _listings = listings;
        _cashiers = cashiers;
        _deals = deals;
        _quotes = quotes;
        _invoices = invoices;
        _recipients = recipients;
        _segmentation = segmentation;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<List<DuplicateGroupDto>> FindDuplicatesAsync() {
        // Loads, untracked, only the fields used for matching and display, for every client the
        // repository returns. All grouping below runs in memory on this list.
        var clients = await _clients.GetAll()
            .AsNoTracking()
            .Select(c => new {
                c.Id,
                c.FirstName,
                c.LastName,
                c.Phone,
                c.SecondPhone,
                c.Email,
                c.CreationTime
            })
            .ToListAsync();

        // Interaction counts per client, computed up front.
        var interactions = await _interactions.GetAll()
            .AsNoTracking()
            .Where(i => i.ClientId != null)
            .GroupBy(i => i.ClientId)
            .Select(g => new { ClientId = g.Key, Count = g.Count() })
            .ToListAsync();
        // The query filtered out null ClientIds, so .Value cannot throw here. A client with no
        // interactions is absent from the dictionary and later reads as zero.
        var interactionsByClient = interactions.ToDictionary(x => x.ClientId!.Value, x => x.Count);

        // Groups are built phone first, then email, then name, so earlier passes win. If A and B
        // share a phone and B and C share an email, the phone pass groups A and B, and the email
        // pass is left with only C and adds nothing. Both phone fields are keyed by their last
        // nine digits, shorter keys are dropped, and Distinct removes a client listed twice when
        // both numbers match.
        var groups = new List<DuplicateGroupDto>();
        // Shared by the three AddGroups passes, so a client grouped on phone is not offered again
        // under email or name.
        var alreadyGrouped = new HashSet<Guid>();

        // Deliberately narrow: phone, email and exact name — nothing fuzzier.
        AddGroups(groups, alreadyGrouped, clients
            .SelectMany(c => new[] { c.Phone, c.SecondPhone }
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => (Key: NormalizePhone(p), Client: c)))
            .Where(x => x.Key.Length >= SignificantDigits)
            .GroupBy(x => x.Key)
            .Select(g => ("Phone", g.Key, g.Select(x => x.Client.Id).Distinct().ToList())));

        // Emails are compared after trimming and lowercasing, so addresses that differ only in
        // case or surrounding spaces share a group. Clients with a blank email are skipped.
        AddGroups(groups, alreadyGrouped, clients
            .Where(c => !string.IsNullOrWhiteSpace(c.Email))
            .GroupBy(c => c.Email!.Trim().ToLowerInvariant())
            .Select(g => ("Email", g.Key, g.Select(c => c.Id).Distinct().ToList())));

        // The key is first and last name joined by a space, trimmed and lowercased. A client with
        // only a last name keys on that name alone. Spacing inside either part is not normalized,
        // so the match is otherwise exact.
        AddGroups(groups, alreadyGrouped, clients
            .Where(c => !string.IsNullOrWhiteSpace(c.FirstName) || !string.IsNullOrWhiteSpace(c.LastName))
            .GroupBy(c => $"{c.FirstName} {c.LastName}".Trim().ToLowerInvariant())
            .Select(g => ("Name", g.Key, g.Select(c => c.Id).Distinct().ToList())));

        // One round trip for every count, not three per candidate.
        var candidateIds = groups.SelectMany(g => g.Candidates).Select(c => c.ClientId).ToList();

        // candidateIds holds only clients that ended up in a group, so each count query is limited
        // to them. EF Core turns Contains over the list into one IN filter per table.
        var properties = await PropertyCountsAsync(candidateIds);
        var deals = await _deals.GetAll()
            .AsNoTracking()
            .Where(d => candidateIds.Contains(d.ClientId))
            .GroupBy(d => d.ClientId)
            .Select(g => new { ClientId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.ClientId, x => x.Count);
        var quotes = await _quotes.GetAll()
            .AsNoTracking()
            .Where(q => candidateIds.Contains(q.ClientId))
            .GroupBy(q => q.ClientId)
            .Select(g => new { ClientId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.ClientId, x => x.Count);
        // An invoice may have no client, so the null check precedes Contains and the grouping key
        // uses the non-null value.
        var invoices = await _invoices.GetAll()
            .AsNoTracking()
            .Where(i => i.ClientId != null && candidateIds.Contains(i.ClientId!.Value))
            .GroupBy(i => i.ClientId!.Value)
            .Select(g => new { ClientId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.ClientId, x => x.Count);

        // Fills each candidate from the in-memory list and the count dictionaries, and
        // GetValueOrDefault turns an absent client into zero. First finds a match because every
        // candidate id came from clients.
        foreach (var candidate in groups.SelectMany(g => g.Candidates)) {
            var c = clients.First(c => c.Id == candidate.ClientId);
            candidate.FullName = $"{c.FirstName} {c.LastName}".Trim();
            candidate.Phone = c.Phone;
            candidate.Email = c.Email;
            candidate.CreationTime = c.CreationTime;
            candidate.Interactions = interactionsByClient.GetValueOrDefault(c.Id);
            candidate.Properties = properties.GetValueOrDefault(c.Id);
            candidate.Deals = deals.GetValueOrDefault(c.Id);
            candidate.Quotes = quotes.GetValueOrDefault(c.Id);
            candidate.Invoices = invoices.GetValueOrDefault(c.Id);
        }

        // An empty list means no two unplaced clients shared a phone, email or name key.
        return groups;
    }

    /// <inheritdoc />
    public async Task MergeAsync(Guid keepId, Guid duplicateId) {
        // Without this guard, the merge would repoint rows to the same id and then soft-delete the
        // only copy.
        if (keepId == duplicateId)
            throw new AppException("A client cannot be merged into itself.");

        // Both clients are loaded tracked, because FillGapsFrom and the tag merge change them in
        // memory before UpdateAsync. An id that is not found fails here, before any row is
        // changed.
        var keep = await _clients.GetAll().FirstOrDefaultAsync(c => c.Id == keepId)
            ?? throw new AppException("Client to keep was not found.");
        var duplicate = await _clients.GetAll().FirstOrDefaultAsync(c => c.Id == duplicateId)
            ?? throw new AppException("Duplicate client was not found.");

        // Each entry pairs a French label with the number of rows moved. Only non-zero entries
        // reach the activity note, so three interactions and one quote give "3 interactions, 1
        // devis".
        var transported = new List<(string Field, int Count)>();

        transported.Add(("interactions", await Repoint(_interactions,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));

        transported.Add(("rendez-vous", await Repoint(_agendas,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));

        // Apartments, premises, parkings and listings are summed under the single "biens" label.
        var unitCount = await Repoint(_apartments, p => p.ClientId == duplicateId, p => p.ClientId = keepId)
            + await Repoint(_premises, p => p.ClientId == duplicateId, p => p.ClientId = keepId)
            + await Repoint(_parkings, p => p.ClientId == duplicateId, p => p.ClientId = keepId)
            + await Repoint(_listings, p => p.ClientId == duplicateId, p => p.ClientId = keepId);
        transported.Add(("biens", unitCount));

        transported.Add(("affaires", await Repoint(_deals,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));
        transported.Add(("devis", await Repoint(_quotes,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));
        transported.Add(("factures", await Repoint(_invoices,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));
        transported.Add(("envois de campagne", await Repoint(_recipients,
            p => p.ClientId == duplicateId, p => p.ClientId = keepId)));
        // Cashier rows point to their owner through EntityType and EntityId rather than ClientId.
        // Only rows typed as Client are matched, and only EntityId is rewritten.
        transported.Add(("règlements", await Repoint(_cashiers,
            p => p.EntityType == CashierEntityType.Client && p.EntityId == duplicateId,
            p => p.EntityId = keepId)));

        // Reads the duplicate's values, so it must run before the duplicate is emptied of tags and
        // deleted. The kept client's non-blank values always win.
        FillGapsFrom(keep, duplicate);

        // The union collapses tag ids present on both clients. Unreadable tag JSON on either side
        // counts as no tags instead of failing the merge.
        var mergedTags = ParseTagIds(keep.TagIds);
        mergedTags.UnionWith(ParseTagIds(duplicate.TagIds));
        keep.TagIds = JsonSerializer.Serialize(mergedTags.ToList());
        // Emptied so a later segmentation sync for the dropped row cannot still
        // count it in the tag's client membership.
        duplicate.TagIds = "[]";

        // The transaction opened here is committed only at the end, so the saves below go through
        // it. An exception before CommitAsync leaves it uncommitted when await using disposes it.
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        await _clients.UpdateAsync(keep);
        await _clients.UpdateAsync(duplicate);
        await CarryAssignmentsOverAsync(keepId, duplicateId);
        // This first save stores the merged tags and the emptied duplicate tags before either
        // segmentation sync runs.
        await _unitOfWork.SaveChangesAsync();

        // Both clients are synced while the duplicate is still undeleted, using the tag lists just
        // saved.
        await _segmentation.SyncClientTagsAsync(keepId);
        await _segmentation.SyncClientTagsAsync(duplicateId);

        // The duplicate row is flagged rather than removed, after the sync, and the flag is stored
        // by a second SaveChangesAsync.
        duplicate.IsDeleted = true;
        duplicate.DeletionTime = DateTime.Now;
        duplicate.DeleterUserId = CurrentUser.UserId;
        await _clients.UpdateAsync(duplicate);
        await _unitOfWork.SaveChangesAsync();

        // The note holds the duplicate's trimmed name. The carried counts are appended only when
        // at least one of them is above zero.
        var carried = transported.Where(m => m.Count > 0)
            .Select(m => $"{m.Count} {m.Field}")
            .ToList();

        // Records the merge on the kept client's activity timeline.
        await _interactions.InsertAsync(new PartyInteraction {
            Id = Guid.NewGuid(),
            ClientId = keepId,
            CompanyId = CurrentCompany.CompanyId,
            Type = InteractionType.Note,
            Direction = InteractionDirection.System,
            Subject = "DuplicateMerged",
            Notes = $"{duplicate.FirstName} {duplicate.LastName}".Trim()
                    + (carried.Count == 0 ? "" : $" — transportés : {string.Join(", ", carried)}"),
            OccurredAt = DateTime.Now,
            IsSystemGenerated = true,
            PerformedByUserId = CurrentUser.UserId,
        });
        // Saves the note with its own SaveChangesAsync inside the same transaction, after the soft
        // delete.
        await _unitOfWork.SaveChangesAsync();

        await transaction.CommitAsync();
    }

    // The duplicate's assignments move to the kept client, except those the kept
    // client already has (same user, or a second lead), which are deleted.
    private async Task CarryAssignmentsOverAsync(Guid keepId, Guid duplicateId) {
        // Loads both clients' assignments, tracked, in one query. The kept client's rows form the
        // comparison set.
        var rows = await _assignments.GetAll()
            .Where(a => a.SubjectType == "client" && (a.SubjectId == keepId || a.SubjectId == duplicateId))
            .ToListAsync();
        var kept = rows.Where(a => a.SubjectId == keepId).ToList();

        // A row that is moved is added to kept, so later duplicate rows are also checked against
        // it. For example, kept has U1 as lead and the duplicate has U1, U2 as lead and U3 as a
        // non-lead: U1 is deleted for the same user, U2 for a second lead, and U3 moves.
        foreach (var row in rows.Where(a => a.SubjectId == duplicateId)) {
            var duplicates = kept.Any(other => other.UserId == row.UserId)
                             || (row.Role == EntityAssignmentRole.Lead
                                 && kept.Any(other => other.Role == EntityAssignmentRole.Lead));
            if (duplicates) {
                await _assignments.DeleteAsync(row.Id);
            } else {
                row.SubjectId = keepId;
                await _assignments.UpdateAsync(row);
                kept.Add(row);
            }
        }
    }

    /// <summary>
    /// Returns an empty set for blank input, a JSON null, or text that does not parse as a list of
    /// Guids, so a bad tag column never stops a merge.
    /// </summary>
    private static HashSet<Guid> ParseTagIds(string? json) {
        if (string.IsNullOrWhiteSpace(json)) return new HashSet<Guid>();
        try {
            return JsonSerializer.Deserialize<List<Guid>>(json)?.ToHashSet() ?? new HashSet<Guid>();
        } catch {
            return new HashSet<Guid>();
        }
    }

    // Fills the kept client's empty fields from the duplicate.
    private static void FillGapsFrom(Client keep, Client duplicate) {
        keep.Phone = Prefer(keep.Phone, duplicate.Phone);
        keep.SecondPhone = Prefer(keep.SecondPhone, duplicate.SecondPhone);
        keep.Email = Prefer(keep.Email, duplicate.Email);
        keep.Address = Prefer(keep.Address, duplicate.Address);
        keep.City = Prefer(keep.City, duplicate.City);
        keep.Country = Prefer(keep.Country, duplicate.Country);
        keep.BirthPlace = Prefer(keep.BirthPlace, duplicate.BirthPlace);
        keep.Facebook = Prefer(keep.Facebook, duplicate.Facebook);
        keep.Instagram = Prefer(keep.Instagram, duplicate.Instagram);
        keep.Twitter = Prefer(keep.Twitter, duplicate.Twitter);
        keep.Requirements = Prefer(keep.Requirements, duplicate.Requirements);

        // Nullable fields use ??=, so only a null on the kept client is filled. A zero budget or
        // size that is already set stays.
        keep.BirthDate ??= duplicate.BirthDate;
        keep.GroupId ??= duplicate.GroupId;
        keep.ProfessionId ??= duplicate.ProfessionId;
        keep.ProfilePictureId ??= duplicate.ProfilePictureId;
        keep.BudgetMin ??= duplicate.BudgetMin;
        keep.BudgetMax ??= duplicate.BudgetMax;
        keep.MinSize ??= duplicate.MinSize;
        keep.PreferredProjectId ??= duplicate.PreferredProjectId;
        keep.PreferredPropertyKind ??= duplicate.PreferredPropertyKind;

        // The duplicate's source replaces the kept one only while the kept source is Unknown.
        if (keep.Source == ClientSource.Unknown)
            keep.Source = duplicate.Source;

        // Raises the kept status only when the duplicate's status is higher by enum value and is
        // not Lost. A Lost duplicate therefore never changes the kept status.
        if (duplicate.Status != ClientStatus.Lost && duplicate.Status > keep.Status)
            keep.Status = duplicate.Status;

        // The kept client ends with the later of the two last interactions and the earlier of the
        // two follow-up dates. A null on the duplicate changes nothing.
        if (duplicate.LastInteractionAt is { } last &&
            (keep.LastInteractionAt is null || last > keep.LastInteractionAt))
            keep.LastInteractionAt = last;

        if (duplicate.NextFollowUpDate is { } next &&
            (keep.NextFollowUpDate is null || next < keep.NextFollowUpDate))
            keep.NextFollowUpDate = next;
    }

    /// <summary>
    /// Keeps the first value unless it is null or whitespace. When both values are blank, the field
    /// becomes an empty string rather than null.
    /// </summary>
    private static string? Prefer(string? kept, string? other) =>
        string.IsNullOrWhiteSpace(kept) ? other ?? string.Empty : kept;

    // Repoints a client's history to its surviving row.
    private async Task<int> Repoint<TEntity>(IRepository<TEntity, Guid> repository,
                                             Expression<Func<TEntity, bool>> match,
                                             Action<TEntity> repoint) where TEntity : class {
        // Rows are loaded tracked, so the repoint action's changes are seen. Each row goes to
        // UpdateAsync, and the returned count is the number matched, zero when none.
        var rows = await repository.GetAll().Where(match).ToListAsync();
        foreach (var row in rows) {
            repoint(row);
            await repository.UpdateAsync(row);
        }
        return rows.Count;
    }

    private async Task<Dictionary<Guid, int>> PropertyCountsAsync(List<Guid> clientIds) {
        // Returning early skips three queries with an empty Contains list when no group was found.
        if (clientIds.Count == 0)
            return new Dictionary<Guid, int>();

        var counts = new Dictionary<Guid, int>();
        // Counts one per returned row, so a client owning two apartments and one parking gets
        // three.
        void Add(IEnumerable<Guid> ids) {
            foreach (var id in ids) counts[id] = counts.GetValueOrDefault(id) + 1;
        }

        Add(await _apartments.GetAll().AsNoTracking()
            .Where(a => a.ClientId != null && clientIds.Contains(a.ClientId!.Value))
            .Select(a => a.ClientId!.Value).ToListAsync());
        Add(await _premises.GetAll().AsNoTracking()
            .Where(p => p.ClientId != null && clientIds.Contains(p.ClientId!.Value))
            .Select(p => p.ClientId!.Value).ToListAsync());
        Add(await _parkings.GetAll().AsNoTracking()
            .Where(p => p.ClientId != null && clientIds.Contains(p.ClientId!.Value))
            .Select(p => p.ClientId!.Value).ToListAsync());

        return counts;
    }

    /// <summary>
    /// Strips every non-digit and keeps at most the last nine. "+33 6 12 34 56 78" and "06 12 34 56
    /// 78" both become "612345678". Shorter results are returned whole and filtered out by the
    /// caller.
    /// </summary>
    private static string NormalizePhone(string phone) {
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        return digits.Length <= SignificantDigits ? digits : digits[^SignificantDigits..];
    }

    private static void AddGroups(List<DuplicateGroupDto> groups, HashSet<Guid> alreadyGrouped,
                                  IEnumerable<(string Field, string Matched, List<Guid> ClientIds)> candidates) {
        foreach (var candidate in candidates) {
            // Ids placed in an earlier group are removed first. A key left with fewer than two
            // unplaced clients makes no group.
            var ids = candidate.ClientIds.Where(id => !alreadyGrouped.Contains(id)).ToList();
            if (ids.Count < 2) continue;

            foreach (var id in ids) alreadyGrouped.Add(id);
            // MatchedOn is "Phone", "Email" or "Name", and MatchedValue is the normalized key
            // rather than the stored value.
            groups.Add(new DuplicateGroupDto {
                MatchedOn = candidate.Field,
                MatchedValue = candidate.Matched,
                Candidates = ids.ConvertAll(id => new DuplicateCandidateDto { ClientId = id })
            });
        }
    }
}
