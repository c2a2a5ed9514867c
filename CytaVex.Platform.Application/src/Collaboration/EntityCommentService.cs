/*
 * Persists comments and the mentions in them, and reads them back as DTOs. Each write operation
 * queues its inserts, updates or deletes through the repositories and commits them with a single
 * SaveChangesAsync at the end. All reads use AsNoTracking and end in ToDtosAsync, which loads
 * mentions and author names for the whole batch at once. A mention is unread while its ReadAt is
 * null; GetUnreadMentionsAsync lists those for the current user, and MarkMentionsReadAsync stamps
 * them one subject at a time.
 */
using CytaVex.Authorization.Users;
using CytaVex.Domain;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>
/// The notes written on a record and the users they mention, in the same store shape as the
/// assignments: subject type (lowercased) and id, whatever module the record belongs to.
/// </summary>
public class EntityCommentService : IEntityCommentService
{
    private readonly IRepository<EntityComment, Guid> _comments;
    private readonly IRepository<EntityCommentMention, Guid> _mentions;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICurrentUser _currentUser;
    private readonly IRepository<User, long> _users;

    public EntityCommentService(
        IRepository<EntityComment, Guid> comments,
        IRepository<EntityCommentMention, Guid> mentions,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        IRepository<User, long> users)
    {
        _comments = comments;
        _mentions = mentions;
        _unitOfWork = unitOfWork;
        _currentUser = currentUser;
        _users = users;
    }

    /// <summary>
    /// Every query and insert goes through this. Null becomes an empty string, and " Invoice "
    /// becomes "invoice", so callers' casing or spacing never splits one subject's comments.
    /// </summary>
    private static string Normalized(string entityType) => (entityType ?? string.Empty).Trim().ToLowerInvariant();

    public async Task<List<EntityCommentDto>> GetForAsync(EntityRef subject)
    {
        var type = Normalized(subject.EntityType);
        // Oldest first, by CreationTime.
        var rows = await _comments.GetAll().AsNoTracking()
            .Where(c => c.SubjectType == type && c.SubjectId == subject.Id)
            .OrderBy(c => c.CreationTime)
            .ToListAsync();
        return await ToDtosAsync(rows);
    }

    public async Task<EntityCommentDto> AddAsync(EntityRef subject, string body, IReadOnlyCollection<long> mentionedUserIds)
    {
        var comment = new EntityComment
        {
            Id = Guid.NewGuid(),
            SubjectType = Normalized(subject.EntityType),
            SubjectId = subject.Id,
            Body = body,
        };
        await _comments.InsertAsync(comment);
        // A null list means no mentions. Duplicates are collapsed, so ids 3, 3, 5 give two mention
        // rows.
        foreach (var userId in (mentionedUserIds ?? Array.Empty<long>()).Distinct())
        {
            await _mentions.InsertAsync(new EntityCommentMention { Id = Guid.NewGuid(), CommentId = comment.Id, UserId = userId });
        }
        // The comment and all its mentions are committed together, after every insert is queued.
        await _unitOfWork.SaveChangesAsync();
        // The saved entity is passed through ToDtosAsync, so the returned DTO has the same shape
        // as the listed ones.
        return (await ToDtosAsync([comment])).Single();
    }

    public async Task<EntityCommentDto> EditAsync(Guid commentId, string body)
    {
        var comment = await _comments.GetAsync(commentId);
        // Only Body changes; the existing mention rows are left as they were.
        comment.Body = body;
        await _comments.UpdateAsync(comment);
        await _unitOfWork.SaveChangesAsync();
        return (await ToDtosAsync([comment])).Single();
    }

    public async Task DeleteAsync(Guid commentId)
    {
        // The comment's mentions are queued for deletion before the comment, and both are
        // committed in the same save.
        var mentions = await _mentions.GetAll().Where(m => m.CommentId == commentId).ToListAsync();
        foreach (var mention in mentions)
        {
            await _mentions.DeleteAsync(mention);
        }
        await _comments.DeleteAsync(commentId);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<EntityCommentDto>> GetUnreadMentionsAsync()
    {
        var userId = _currentUser.UserId;
        // The comment ids are materialized first, and the following Contains filters comments
        // against that list.
        var commentIds = await _mentions.GetAll().AsNoTracking()
            .Where(m => m.UserId == userId && m.ReadAt == null)
            .Select(m => m.CommentId)
            .ToListAsync();
        var rows = await _comments.GetAll().AsNoTracking()
            .Where(c => commentIds.Contains(c.Id))
            .OrderBy(c => c.CreationTime)
            .ToListAsync();
        return await ToDtosAsync(rows);
    }

    public async Task MarkMentionsReadAsync(EntityRef subject)
    {
        var type = Normalized(subject.EntityType);
        var userId = _currentUser.UserId;
        // This query is not executed here. It composes into the mention query below as a subquery,
        // so the filter runs in one round trip.
        var commentIds = _comments.GetAll().Where(c => c.SubjectType == type && c.SubjectId == subject.Id).Select(c => c.Id);
        var unread = await _mentions.GetAll()
            .Where(m => m.UserId == userId && m.ReadAt == null && commentIds.Contains(m.CommentId))
            .ToListAsync();
        foreach (var mention in unread)
        {
            // Local time. The stamps are saved together afterwards, and SaveChangesAsync runs even
            // when nothing was unread.
            mention.ReadAt = DateTime.Now;
            await _mentions.UpdateAsync(mention);
        }
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task<List<EntityCommentDto>> ToDtosAsync(List<EntityComment> rows)
    {
        // An empty input returns at once, with no mention or user queries.
        if (rows.Count == 0)
        {
            return new List<EntityCommentDto>();
        }

        var ids = rows.Select(row => row.Id).ToList();
        var mentions = await _mentions.GetAll().AsNoTracking()
            .Where(m => ids.Contains(m.CommentId))
            .ToListAsync();
        // Names are loaded in one query, and a blank Name falls back to UserName, as for assignments.
        var authorIds = rows.Select(row => row.CreatorUserId ?? 0).Distinct().ToList();
        var names = await _users.GetAll().AsNoTracking()
            .Where(user => authorIds.Contains(user.Id))
            .ToDictionaryAsync(user => user.Id, user => string.IsNullOrWhiteSpace(user.Name) ? user.UserName : user.Name);

        // A null creator maps to id 0 and, unless a user with id 0 is found, an empty name. IsMine
        // compares the creator with the current user. Each comment's mention ids are filtered in
        // memory from the batch loaded above.
        return rows.Select(row => new EntityCommentDto(
                row.Id,
                new EntityRef(row.SubjectType, row.SubjectId),
                row.Body,
                row.CreatorUserId ?? 0,
                names.GetValueOrDefault(row.CreatorUserId ?? 0, string.Empty),
                row.CreationTime,
                row.LastModificationTime,
                row.CreatorUserId == _currentUser.UserId,
                mentions.Where(m => m.CommentId == row.Id).Select(m => m.UserId).ToList()))
            .ToList();
    }
}
