using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;

namespace CytaVex.Ai;

/// <summary>One conversation of a user with the assistant, under a short title.</summary>
[Table("ChatSessions", Schema = "ai")]
public class AiChatSession : FullAuditedEntity<Guid>
{
    public Guid? CompanyId { get; set; }

    public long UserId { get; set; }

    [MaxLength(120)]
    public string Title { get; set; } = string.Empty;
}

/// <summary>One message of a conversation, in order of Rank.</summary>
[Table("ChatEntries", Schema = "ai")]
public class AiChatEntry
{
    [Key]
    public Guid Id { get; set; }

    public Guid? CompanyId { get; set; }

    public Guid SessionId { get; set; }

    public int Rank { get; set; }

    public bool IsUser { get; set; }

    public string Text { get; set; } = string.Empty;

    /// <summary>The sources an answer quotes, as the assistant wrote them.</summary>
    public string? Sources { get; set; }

    /// <summary>An action the answer proposes and the user has not settled yet.</summary>
    public string? ActionJson { get; set; }

    [MaxLength(260)]
    public string? AttachmentName { get; set; }
}
