/*
 * Data shapes for CRM e-mail campaigns, client segments, the clients matched by a segment, bulk
 * action results and e-mail templates. A campaign picks recipients through a SegmentFilterDto or a
 * saved segment id, and its recipients carry per-client send status and errors. The save types
 * carry a RowVersion through IHasConcurrencyToken, while the read types inherit theirs from
 * EntityDto.
 */
using CytaVex.Clients;

namespace CytaVex.Crm;

public class EmailCampaignDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// Has no initializer here and may be null, unlike SaveCampaignDto, where it starts as an empty
    /// filter that matches every client.
    /// </summary>
    public SegmentFilterDto Filter { get; set; }
    public Guid? SegmentId { get; set; }
    public EmailCampaignStatus Status { get; set; }
    public DateTime? SentAt { get; set; }
    /// <summary>
    /// The recipient count and the sent, failed and skipped counts are separate totals carried with
    /// the campaign.
    /// </summary>
    public int RecipientCount { get; set; }
    public int SentCount { get; set; }
    public int FailedCount { get; set; }
    public int SkippedCount { get; set; }
}

/// <summary>Creates (null Id) or updates a campaign.</summary>
public class SaveCampaignDto : IHasConcurrencyToken
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public SegmentFilterDto Filter { get; set; } = new();
    public Guid? SegmentId { get; set; }
    /// <summary>
    /// Null for a new campaign, since nothing has been stored yet.
    /// </summary>
    public byte[] RowVersion { get; set; }
}

public class CampaignRecipientDto
{
    public Guid Id { get; set; }
    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string Email { get; set; }
    public CampaignRecipientStatus Status { get; set; }
    public DateTime? SentAt { get; set; }
    public string Error { get; set; }
}

/// <summary>
/// The criteria that pick clients for a segment or a campaign; every criterion left empty
/// matches all clients.
/// </summary>
public class SegmentFilterDto
{
    public ClientStatus? Status { get; set; }
    public ClientSource? Source { get; set; }
    public long? AssignedToUserId { get; set; }
    public string City { get; set; }
    public decimal? BudgetAtLeast { get; set; }
    public decimal? BudgetAtMost { get; set; }
    /// <summary>
    /// The filter offers both a fixed date and a number of days for the same idea of time since the
    /// last contact.
    /// </summary>
    public DateTime? NotContactedSince { get; set; }
    public int? NotContactedForDays { get; set; }
    public Guid? GroupId { get; set; }
    public Guid? ProfessionId { get; set; }
    public Guid? PreferredProjectId { get; set; }
    public PropertyKind? PreferredPropertyKind { get; set; }
    /// <summary>
    /// Starts as an empty list, so no tag constraint applies unless ids are added.
    /// </summary>
    public List<Guid> TagIds { get; set; } = new();
}

public class ClientSegmentDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public SegmentFilterDto Filter { get; set; } = new();
    public string PresetKey { get; set; }
    public int Order { get; set; }
}

/// <summary>Creates (null Id) or updates a segment.</summary>
public class SaveClientSegmentDto : IHasConcurrencyToken
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public SegmentFilterDto Filter { get; set; } = new();
    /// <summary>
    /// Null when creating, like the campaign save form.
    /// </summary>
    public byte[] RowVersion { get; set; }
}

public class SegmentMemberDto
{
    public Guid ClientId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Phone { get; set; }
    public string Email { get; set; }
    public ClientStatus Status { get; set; }
    public DateTime? LastInteractionAt { get; set; }
}

/// <summary>What a bulk action did: rows changed, rows already in that state, ids not found.</summary>
public class BulkActionResultDto
{
    public int Changed { get; set; }
    public int Unchanged { get; set; }
    /// <summary>
    /// Holds the ids themselves rather than a count, so the caller can tell which ones were not
    /// found.
    /// </summary>
    public List<Guid> Failed { get; set; } = new();
}

public class EmailTemplateDto : EntityDto<Guid>
{
    /// <summary>
    /// Empty by default, which makes a template custom, because IsSystem tests for a non-empty key.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    /// <summary>A built-in template: only those carry a key (see SystemEmailTemplates).</summary>
    public bool IsSystem => !string.IsNullOrEmpty(Key);
}
