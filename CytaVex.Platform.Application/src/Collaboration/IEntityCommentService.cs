using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>Les notes attachées à une fiche, et les mentions qu'elles contiennent.</summary>
public interface IEntityCommentService
{
    Task<List<EntityCommentDto>> GetForAsync(EntityRef subject);

    /// <summary>
    /// The mentioned users are passed explicitly alongside the body.
    /// </summary>
    Task<EntityCommentDto> AddAsync(EntityRef subject, string body, IReadOnlyCollection<long> mentionedUserIds);

    Task<EntityCommentDto> EditAsync(Guid commentId, string body);

    Task DeleteAsync(Guid commentId);

    /// <summary>
    /// Mentions not yet read.
    /// </summary>
    Task<List<EntityCommentDto>> GetUnreadMentionsAsync();

    /// <summary>
    /// Marks as read the mentions found on the given record.
    /// </summary>
    Task MarkMentionsReadAsync(EntityRef subject);
}
