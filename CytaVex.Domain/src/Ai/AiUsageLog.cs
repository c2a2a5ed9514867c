using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Ai;

/// <summary>
/// What became of a suggestion of the assistant. Same values as the engine's AiDecision
/// (Pending 0, Accepted 1, refused 2, modified 3).
/// </summary>
public enum AiSuggestionDecision
{
    Pending = 0,
    Accepted = 1,
    Discarded = 2,
    Edited = 3,
}

/// <summary>One call of the assistant: who, for what, how many tokens, and what came of it.</summary>
[Table("UsageLog", Schema = "ai")]
public class AiUsageLog
{
    [Key]
    public Guid Id { get; set; }

    public Guid? CompanyId { get; set; }

    public long? UserId { get; set; }

    public DateTime Moment { get; set; }

    [MaxLength(200)]
    public string Purpose { get; set; } = string.Empty;

    public int InputTokens { get; set; }

    public int OutputTokens { get; set; }

    public int TotalTokens => InputTokens + OutputTokens;

    public bool Succeeded { get; set; }

    public AiSuggestionDecision Decision { get; set; }
}
