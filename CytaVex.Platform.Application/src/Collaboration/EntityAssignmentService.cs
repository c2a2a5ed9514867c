using CytaVex.Authorization.Users;
using CytaVex.Domain;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>
/// A reusable service: forms derive "who owns this?" from this one contract instead
/// of owning a column. Resolution walks the hierarchy chain up to the root; the store
/// underneath never changes shape as verticals add assignable entity types.
/// </summary>
public class EntityAssignmentService : IEntityAssignmentService
{
    private readonly IRepository<EntityAssignment, Guid> _assignments;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICurrentUser _currentUser;
    private readonly IRepository<User, long> _users;
    private readonly IEntityLineage _lineage;

    public EntityAssignmentService(
        IRepository<EntityAssignment, Guid> assignments,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        IRepository<User, long> users,
        IEntityLineage lineage)
    {
        _assignments = assignments;
        _unitOfWork = unitOfWork;
        _currentUser = currentUser;
        _users = users;
        _lineage = lineage;
    }

    // Stored lowercased, matching the convention the rest of the platform follows for entity
    // type names (history links, trails) — a single exact comparison covers every caller.
    private static string Normalized(string entityType) => (entityType ?? string.Empty).Trim().ToLowerInvariant();

    public async Task<List<EntityAssignmentDto>> GetForAsync(EntityRef subject)
    {
        var type = Normalized(subject.EntityType);
        var rows = await _assignments.GetAll().AsNoTracking()
            .Where(a => a.SubjectType == type && a.SubjectId == subject.Id)
            .ToListAsync();
        return await ToDtosAsync(rows);
    }

    public async Task<Dictionary<Guid, long>> GetOwnersAsync(string subjectType, IReadOnlyCollection<Guid> subjectIds)
    {
        // An empty input returns at once, which also avoids sending a query with an empty id list.
        if (subjectIds.Count == 0)
        {
            return new Dictionary<Guid, long>();
        }

        var type = Normalized(subjectType);
        // Duplicate ids are removed before they go into the query's id list.
        var ids = subjectIds.Distinct().ToList();
        // ToDictionaryAsync throws on a duplicate key, so this relies on each subject having at
        // most one Owner row; a second Owner row for one id fails the whole lookup rather than
        // picking one.
        return await _assignments.GetAll().AsNoTracking()
            .Where(a => a.SubjectType == type && ids.Contains(a.SubjectId) && a.Role == EntityAssignmentRole.Owner)
            .ToDictionaryAsync(a => a.SubjectId, a => a.UserId);
    }

    public async Task<EntityOwnership> GetOwnershipAsync(EntityRef subject)
    {
        // Walk from the entity itself up to the root. The owner nearest the entity wins, so a
        // record can override its parent; absent any explicit owner, it inherits its parent's.
        var ownRow = (await GetForAsync(subject)).FirstOrDefault(row => row.Role == EntityAssignmentRole.Owner);
        if (ownRow is not null)
        {
            return new EntityOwnership(ownRow.UserId, ownRow.UserName, InheritedFrom: null);
        }

        // Ancestors are taken in the order the lineage returns them, and the first with an Owner
        // row wins; a missing entry or an empty chain means nobody owns the record.
        if (!(await _lineage.LineageOfAsync(new[] { subject })).TryGetValue(subject, out var ancestors) || ancestors.Count == 0)
        {
            return EntityOwnership.Nobody;
        }

        foreach (var ancestor in ancestors)
        {
            var row = (await GetForAsync(ancestor)).FirstOrDefault(row => row.Role == EntityAssignmentRole.Owner);
            if (row is not null)
            {
                // The ancestor that supplied the owner is returned so callers can show where the
                // ownership was inherited from.
                return new EntityOwnership(row.UserId, row.UserName, ancestor);
            }
        }

        return EntityOwnership.Nobody;
    }

    public async Task SetOwnerAsync(EntityRef subject, long? userId)
    {
        var type = Normalized(subject.EntityType);

        // Replace the owner rather than layering rows: "set" means exactly one owner at a time.
        var existingOwners = await _assignments.GetAll()
            .Where(a => a.SubjectType == type && a.SubjectId == subject.Id && a.Role == EntityAssignmentRole.Owner)
            .ToListAsync();
        foreach (var row in existingOwners)
        {
            await _assignments.DeleteAsync(row.Id);
        }

        // A null userId only clears the owner, so the record falls back to inheriting from its
        // parent.
        if (userId is long id)
        {
            // Reuse an existing collaborator row (an Owner is also someone you can trail), so
            // promoting a collaborator doesn't leave a duplicate pair behind.
            var existing = await _assignments.GetAll()
                .FirstOrDefaultAsync(a => a.SubjectType == type && a.SubjectId == subject.Id && a.UserId == id);
            if (existing is not null)
            {
                existing.Role = EntityAssignmentRole.Owner;
                existing.AssignedByUserId = _currentUser.UserId;
                existing.AssignedAt = DateTime.Now;
                await _assignments.UpdateAsync(existing);
            }
            else
            {
                await InsertAsync(subject, id, EntityAssignmentRole.Owner);
            }
        }

        // The deletes and the insert or update are saved together, so the record is never left
        // stored with no owner between the two steps.
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<Guid>> SetOwnerManyAsync(string subjectType, IReadOnlyCollection<Guid> subjectIds, long? userId)
    {
        if (subjectIds.Count == 0)
        {
            return new List<Guid>();
        }

        var type = Normalized(subjectType);
        var ids = subjectIds.Distinct().ToList();

        // One query for every existing assignment row of any of these rows, then decide per id in
        // memory — so "already this owner" rows are left untouched and don't count as changed.
        // The same "replace, don't layer" rule as SetOwnerAsync, applied per id.
        var existingRows = await _assignments.GetAll()
            .Where(a => a.SubjectType == type && ids.Contains(a.SubjectId))
            .ToListAsync();

        var changedIds = new List<Guid>();
        foreach (var id in ids)
        {
            var rowsHere = existingRows.Where(a => a.SubjectId == id).ToList();
            var current = rowsHere.FirstOrDefault(row => row.Role == EntityAssignmentRole.Owner);
            // Both sides null counts as a match: with no owner and no requested owner, the id is
            // skipped and not reported as changed.
            if (current?.UserId == userId || (current is null && userId is null))
            {
                // Already assigned exactly what was asked for: a genuine no-op for this row.
                continue;
            }

            if (current is not null)
            {
                await _assignments.DeleteAsync(current.Id);
            }

            if (userId is long wanted)
            {
                // Reuse an existing collaborator row rather than leaving a duplicate behind,
                // mirroring SetOwnerAsync's promotion handling.
                var existing = rowsHere.FirstOrDefault(row => row.UserId == wanted && row.Role != EntityAssignmentRole.Owner);
                if (existing is not null)
                {
                    existing.Role = EntityAssignmentRole.Owner;
                    existing.AssignedByUserId = _currentUser.UserId;
                    existing.AssignedAt = DateTime.Now;
                    await _assignments.UpdateAsync(existing);
                }
                else
                {
                    // The id is built from the normalized type, so the inserted row matches what
                    // the lookups here compare against.
                    await InsertAsync(new EntityRef(type, id), wanted, EntityAssignmentRole.Owner);
                }
            }

            changedIds.Add(id);
        }

        await _unitOfWork.SaveChangesAsync();
        return changedIds;
    }

    public async Task AddCollaboratorAsync(EntityRef subject, long userId)
    {
        var type = Normalized(subject.EntityType);
        var exists = await _assignments.GetAll().AsNoTracking()
            .AnyAsync(a => a.SubjectType == type && a.SubjectId == subject.Id && a.UserId == userId);
        // Any existing row for this user counts, including an Owner row, so adding a collaborator
        // never demotes an owner or creates a second row for the same pair.
        if (exists)
        {
            return;
        }

        await InsertAsync(subject, userId, EntityAssignmentRole.Collaborator);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task RemoveAsync(EntityRef subject, long userId)
    {
        var type = Normalized(subject.EntityType);
        // Removes every row for the pair whatever its role, so removing an owner leaves the record
        // to inherit its parent's owner.
        var rows = await _assignments.GetAll()
            .Where(a => a.SubjectType == type && a.SubjectId == subject.Id && a.UserId == userId)
            .ToListAsync();
        foreach (var row in rows)
        {
            await _assignments.DeleteAsync(row.Id);
        }

        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<int> ReleaseEverythingForAsync(long userId)
    {
        var rows = await _assignments.GetAll().Where(a => a.UserId == userId).ToListAsync();
        // Skipping the save when there is nothing to delete keeps a leaving user with no
        // assignments from costing a write.
        if (rows.Count == 0)
        {
            return 0;
        }

        foreach (var row in rows)
        {
            await _assignments.DeleteAsync(row.Id);
        }

        await _unitOfWork.SaveChangesAsync();
        // Returns how many distinct records were freed, not how many rows were deleted: a user who
        // is Owner of one record and Collaborator on another yields 2, but two rows on the same
        // record yield 1.
        return rows.Select(row => row.SubjectId).Distinct().Count();
    }

    private Task InsertAsync(EntityRef subject, long userId, EntityAssignmentRole role) => _assignments.InsertAsync(new EntityAssignment
    {
        Id = Guid.NewGuid(),
        Subject = subject,
        UserId = userId,
        Role = role,
        AssignedByUserId = _currentUser.UserId,
        AssignedAt = DateTime.Now,
    });

    private async Task<List<EntityAssignmentDto>> ToDtosAsync(List<EntityAssignment> rows)
    {
        if (rows.Count == 0)
        {
            return new List<EntityAssignmentDto>();
        }

        // Names are loaded in a single query for all distinct users, and a blank Name falls back
        // to UserName.
        var userIds = rows.Select(row => row.UserId).Distinct().ToList();
        var names = await _users.GetAll().AsNoTracking()
            .Where(user => userIds.Contains(user.Id))
            .ToDictionaryAsync(user => user.Id, user => string.IsNullOrWhiteSpace(user.Name) ? user.UserName : user.Name);

        // Rows are ordered by role, then oldest first; a user who can no longer be found gets an
        // empty name instead of the row being dropped.
        return rows.OrderBy(row => row.Role).ThenBy(row => row.AssignedAt)
            .Select(row => new EntityAssignmentDto(
                new EntityRef(row.SubjectType, row.SubjectId),
                row.UserId,
                names.TryGetValue(row.UserId, out var name) ? name : string.Empty,
                row.Role,
                row.AssignedAt))
            .ToList();
    }
}
