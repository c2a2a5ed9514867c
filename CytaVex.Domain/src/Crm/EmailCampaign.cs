using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>
/// A mailing to the clients of a segment: the message, the filter that picked its recipients
/// and the counts of the last send.
/// </summary>
[Table("EmailCampaigns", Schema = "crm")]
public class EmailCampaign : CompanyEntityBase<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;

    /// <summary>The segment filter, serialised as JSON when the campaign was saved.</summary>
    public string SegmentFilterJson { get; set; }
    public Guid? SegmentId { get; set; }

    public EmailCampaignStatus Status { get; set; }
    public DateTime? SentAt { get; set; }
    public long? SentByUserId { get; set; }

    public int RecipientCount { get; set; }
    public int SentCount { get; set; }
    public int FailedCount { get; set; }
    public int SkippedCount { get; set; }
}
