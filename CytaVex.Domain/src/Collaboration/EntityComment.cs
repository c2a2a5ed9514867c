using System;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Collaboration;

/// <summary>
/// A comment written on a record.
/// </summary>
[Table("EntityComments", Schema = "collab")]
public class EntityComment : CompanyEntityBase<Guid>
{
    public string SubjectType { get; set; }
    public Guid SubjectId { get; set; }
    public string Body { get; set; }
}

/// <summary>
/// A user mentioned in a comment; ReadAt is set once they have seen it.
/// </summary>
[Table("EntityCommentMentions", Schema = "collab")]
public class EntityCommentMention : CompanyEntityBase<Guid>
{
    public Guid CommentId { get; set; }
    public EntityComment Comment { get; set; }
    public long UserId { get; set; }
    public DateTime? ReadAt { get; set; }
}
