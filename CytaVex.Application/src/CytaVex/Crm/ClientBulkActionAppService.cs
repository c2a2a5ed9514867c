/*
 * Applies one change to many clients selected by id. The possible changes are an owner through the
 * assignment service, a status or a tag through a shared load-mutate-save helper, and a follow-up
 * logged as an interaction. Each action deduplicates the ids, keeps the first MaxPerAction of them
 * and lists ids with no matching client in Failed. Found clients are counted as Changed or
 * Unchanged. Tag changes rewrite the client's JSON tag list and then ask segmentation to resync
 * the tags for each id.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;

namespace CytaVex.Crm;

/// <summary>
/// Actions en masse sur les clients — assignation, statut, tags, t&acirc;che de
/// relance. Chaque action traite la s&eacute;lection plafonn&eacute;e &agrave; <see cref="MaxPerAction"/>
/// et signale les ids non trouv&eacute;s dans le r&eacute;sultat (jamais d&apos;exception par
/// client — un lot courant tol&egrave;re les ids p&eacute;rim&eacute;s).
/// </summary>
public class ClientBulkActionAppService : AppServiceBase, IClientBulkActionAppService
{
    /// <summary>Cap dur par action — la cible est un parc d&apos;agence.</summary>
    public const int MaxPerAction = 500;

    /// <summary>
    /// Subject key passed to the assignment service to say that the ids belong to clients.
    /// </summary>
    private const string ClientSubject = "client";

    private readonly IRepository<Client, Guid> _clients;
    private readonly IPartyInteractionAppService _interactions;
    private readonly ICrmSegmentationAppService _segmentation;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IEntityAssignmentService _assignments;

    public ClientBulkActionAppService(
        IRepository<Client, Guid> clients,
        IPartyInteractionAppService interactions,
        ICrmSegmentationAppService segmentation,
        IUnitOfWork unitOfWork,
        IEntityAssignmentService assignments,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _clients = clients;
        _interactions = interactions;
        _segmentation = segmentation;
        _unitOfWork = unitOfWork;
        _assignments = assignments;
    }

    /// <inheritdoc />
    public async Task<BulkActionResultDto> AssignOwnerAsync(IReadOnlyList<Guid> clientIds, long? userId)
    {
        var result = new BulkActionResultDto();
        if (clientIds is null || clientIds.Count == 0)
        {
            return result;
        }

        // Distinct runs before Take. For example, 600 ids containing 150 duplicates leave 450
        // unique ids, all of which are kept.
        var capped = clientIds.Distinct().Take(MaxPerAction).ToList();
        // Only the ids are read, untracked, because the assignment service makes the change
        // itself.
        var existing = await _clients.GetAll().AsNoTracking()
            .Where(c => capped.Contains(c.Id)).Select(c => c.Id).ToListAsync();
        foreach (var id in capped.Where(id => !existing.Contains(id)))
        {
            result.Failed.Add(id);
        }

        var changed = await _assignments.SetOwnerManyAsync(ClientSubject, existing, userId);
        result.Changed = changed.Count;
        // For example, 40 found clients with 25 reported as changed give 15 unchanged.
        result.Unchanged = existing.Count - changed.Count;
        return result;
    }

    /// <inheritdoc />
    public Task<BulkActionResultDto> SetStatusAsync(IReadOnlyList<Guid> clientIds, ClientStatus status) =>
        ApplyAsync(clientIds, client =>
        {
            // A client already in the target status counts as Unchanged and is not updated.
            if (client.Status == status)
            {
                return false;
            }

            client.Status = status;
            return true;
        });

    /// <inheritdoc />
    public async Task<BulkActionResultDto> AddTagAsync(IReadOnlyList<Guid> clientIds, Guid tagId)
    {
        var result = await ApplyAsync(clientIds, client =>
        {
            // An unreadable tag list parses as empty, so adding a tag replaces it with a list
            // holding only that tag.
            var tags = ParseTagIds(client.TagIds);
            if (!tags.Add(tagId))
            {
                return false;
            }

            // The list is rewritten in the set's enumeration order, not in the original order.
            client.TagIds = JsonSerializer.Serialize(tags.ToList());
            return true;
        });
        // Resync runs after the batch has been saved, and it gets the caller's ids rather than the
        // found ones.
        await ReprojectTagsAsync(clientIds);
        return result;
    }

    /// <inheritdoc />
    public async Task<BulkActionResultDto> RemoveTagAsync(IReadOnlyList<Guid> clientIds, Guid tagId)
    {
        var result = await ApplyAsync(clientIds, client =>
        {
            var tags = ParseTagIds(client.TagIds);
            if (!tags.Remove(tagId))
            {
                return false;
            }

            client.TagIds = JsonSerializer.Serialize(tags.ToList());
            return true;
        });
        await ReprojectTagsAsync(clientIds);
        return result;
    }

    private async Task ReprojectTagsAsync(IReadOnlyList<Guid> clientIds)
    {
        if (clientIds is null)
        {
            return;
        }

        // This loop takes the first MaxPerAction entries of the raw list, without deduplication or
        // an existence check.
        foreach (var id in clientIds.Take(MaxPerAction))
        {
            await _segmentation.SyncClientTagsAsync(id);
        }
    }

    /// <remarks>
    /// Une <see cref="PartyInteraction"/> avec <c>FollowUpDate</c> est pr&eacute;cis&eacute;ment
    /// la &laquo;&nbsp;t&acirc;che de relance&nbsp;&raquo; de l&apos;agenda : z&eacute;ro nouvelle entit&eacute;.
    /// </remarks>
    public async Task<BulkActionResultDto> CreateFollowUpAsync(
        IReadOnlyList<Guid> clientIds,
        DateTime dueDate,
        string note,
        long? assignedToUserId = null,
        FollowUpPriority priority = FollowUpPriority.Normal)
    {
        var result = new BulkActionResultDto();
        if (clientIds is null || clientIds.Count == 0)
        {
            return result;
        }

        var capped = clientIds.Distinct().Take(MaxPerAction).ToList();
        var known = await _clients.GetAll().AsNoTracking()
            .Where(c => capped.Contains(c.Id)).Select(c => c.Id).ToListAsync();
        // Each found id gets one interaction, and a failing log moves only that id to Failed.
        // Unchanged is never incremented here.
        foreach (var id in capped)
        {
            if (!known.Contains(id))
            {
                result.Failed.Add(id);
                continue;
            }

            try
            {
                await _interactions.LogAsync(new CreatePartyInteractionDto
                {
                    Party = PartyRef.Client(id),
                    Type = InteractionType.Note,
                    Subject = note,
                    Notes = note,
                    OccurredAt = DateTime.Now,
                    FollowUpDate = dueDate,
                    FollowUpNote = note,
                    FollowUpAssignedToUserId = assignedToUserId,
                    FollowUpPriority = priority,
                    IsSystemGenerated = true,
                });
                result.Changed++;
            }
            catch (Exception)
            {
                result.Failed.Add(id);
            }
        }

        return result;
    }

    /// <summary>
    /// Charge les clients s&eacute;lectionn&eacute;s (filtre tenant implicite), applique la
    /// mutation &agrave; ceux qui changent, signale les ids inconnus.
    /// </summary>
    private async Task<BulkActionResultDto> ApplyAsync(
        IReadOnlyList<Guid> clientIds,
        Func<Client, bool> mutate)
    {
        var result = new BulkActionResultDto();
        if (clientIds is null || clientIds.Count == 0)
        {
            return result;
        }

        var capped = clientIds.Distinct().Take(MaxPerAction).ToList();
        // Loaded with tracking because the mutation edits these entities in place.
        var clients = await _clients.GetAll().Where(c => capped.Contains(c.Id)).ToListAsync();
        // Requested ids with no loaded client go to Failed, and the rest of the batch still runs.
        foreach (var id in capped.Where(id => clients.All(c => c.Id != id)))
        {
            result.Failed.Add(id);
        }

        foreach (var client in clients)
        {
            // The mutation returns whether it changed the client, and only changed clients are
            // marked for update.
            if (mutate(client))
            {
                await _clients.UpdateAsync(client);
                result.Changed++;
            }
            else
            {
                result.Unchanged++;
            }
        }

        // One save covers the whole batch.
        await _unitOfWork.SaveChangesAsync();
        return result;
    }

    /// <summary>
    /// Liste JSON d&apos;ids de tags ; vide ou illisible = ensemble vide.
    /// </summary>
    private static HashSet<Guid> ParseTagIds(string json)
    {
        // A null or blank value means no tags yet.
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            // The JSON text null yields null and becomes an empty set. Malformed JSON is caught
            // below and gives the same result.
            return JsonSerializer.Deserialize<List<Guid>>(json)?.ToHashSet() ?? [];
        }
        catch (Exception)
        {
            return [];
        }
    }
}
