using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>One explainable score per scoring run — always keeps an
/// <see cref="Explanation"/>.</summary>
[Table("LeadScores", Schema = "crm")]
public class LeadScore : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Each run adds a row, so the latest score for a deal is the one with the highest ScoredAt.
    /// </summary>
    public Guid DealId { get; set; }
    public int Score { get; set; }
    public DateTime ScoredAt { get; set; }
    /// <summary>
    /// Required, at most 500 characters; an empty string is the default, not null.
    /// </summary>
    [Required][MaxLength(500)] public string Explanation { get; set; } = string.Empty;
    [MaxLength(100)] public string? Model { get; set; }
}
