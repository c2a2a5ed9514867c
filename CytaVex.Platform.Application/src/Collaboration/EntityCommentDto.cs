using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>Transport projection of a comment on an entity, with the author's name already
/// resolved.</summary>
public sealed record EntityCommentDto(
    Guid Id,
    EntityRef Subject,
    string Body,
    long AuthorUserId,
    string AuthorName,
    DateTime WrittenAt,
    DateTime? EditedAt,
    bool IsMine,
    IReadOnlyList<long> MentionedUserIds);
