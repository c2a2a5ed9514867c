using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>Outbound-email audit log. Captures the actual address that was
/// used at the time of the send.</summary>
[Table("EmailLogEntries", Schema = "crm")]
public class EmailLogEntry : CompanyEntityBase<Guid>
{
    /// <summary>The literal address used for the send.</summary>
    public string To { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;

    /// <summary>Free-form name of the send flow.</summary>
    [MaxLength(32)] public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Local time, set when the entry object is created.
    /// </summary>
    public DateTime SentAt { get; set; } = DateTime.Now;
    public bool Succeeded { get; set; }
    public string? Error { get; set; }
}
