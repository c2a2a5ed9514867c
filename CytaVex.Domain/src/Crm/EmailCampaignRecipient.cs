/*
 * Holds one email address of a campaign, with its own send status, send time and error, tied to
 * the campaign by CampaignId and to a client by ClientId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>One recipient of an <see cref="EmailCampaign"/>, with its own send
/// status.</summary>
[Table("EmailCampaignRecipients", Schema = "crm")]
public class EmailCampaignRecipient : CompanyEntityBase<Guid>
{
    public Guid CampaignId { get; set; }
    public EmailCampaign Campaign { get; set; } = null!;

    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// SentAt and Error are nullable, so a recipient can exist with neither set.
    /// </summary>
    public CampaignRecipientStatus Status { get; set; }
    public DateTime? SentAt { get; set; }
    public string? Error { get; set; }
}
