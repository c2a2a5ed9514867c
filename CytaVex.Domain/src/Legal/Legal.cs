using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Enums;

namespace CytaVex.Legal;

[Table("Notaries", Schema = "legal")]
public class Notary : CompanyEntityBase<Guid>
{
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    //Principal office, free text (city / étude).
    [MaxLength(150)]
    public string? Office { get; set; }

    [MaxLength(30)]
    public string? Phone { get; set; }

    [MaxLength(150)]
    public string? Email { get; set; }

    /// <summary>
    /// New notaries start active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

[Table("LegalChains", Schema = "legal")]
public class LegalChain : CompanyEntityBase<Guid>
{
    public Guid ApartmentId { get; set; }

    public Guid ClientId { get; set; }

    public Guid? NotaryId { get; set; }

    public LegalChainKind Kind { get; set; }

    public LegalChainStatus Status { get; set; }

    /// <summary>
    /// Initialised empty so steps can be added without a null check.
    /// </summary>
    public List<LegalStep> Steps { get; set; } = new();

    [MaxLength(500)]
    public string? ClosureReason { get; set; }

    public DateTime? ClosedAt { get; set; }
}

/// <summary>One milestone of a chain. A row means "that stage has been reached, at ReachedAt".</summary>
[Table("LegalSteps", Schema = "legal")]
public class LegalStep : CompanyEntityBase<Guid>
{
    public Guid LegalChainId { get; set; }

    public LegalStepKind Kind { get; set; }

    /// <summary>
    /// Position of the milestone within its chain.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Null means the stage is recorded but not yet reached.
    /// </summary>
    public DateTime? ReachedAt { get; set; }

    public Guid? AttachmentId { get; set; }

    //Expiry threshold for this stage, in days after ReachedAt. Overridable per legal step.
    public int WarnDays { get; set; } = 90;

    [NotMapped]
    public bool IsReached => ReachedAt.HasValue;
}

[Table("Mortgages", Schema = "legal")]
public class Mortgage : CompanyEntityBase<Guid>
{
    public Guid? ApartmentId { get; set; }

    public Guid ProjectId { get; set; }

    [Required]
    [MaxLength(150)]
    public string BeneficiaryName { get; set; } = string.Empty;

    //Rank of the guarantee on the title (1 = first mortgage).
    public int Rank { get; set; } = 1;

    //Optional link to the financing file this guarantee secures.
    public Guid? CreditFileId { get; set; }

    public decimal GuaranteedAmount { get; set; }

    public DateTime InscribedAt { get; set; }

    //"Inscrite sous le n°…" — free text, registries do not share a format.
    [MaxLength(80)]
    public string? RegistryReference { get; set; }

    //Scanned deed of inscription, when one has been uploaded.
    public Guid? AttachmentId { get; set; }

    //Set when the guarantee is lifted (full repayment, sale...). Null = still inscribed.
    public DateTime? ReleasedAt { get; set; }

    public Guid? ReleaseAttachmentId { get; set; }

    //Why ReleasedAt is set. Null while still inscribed.
    public MortgageReleaseReason? ReleaseReason { get; set; }

    /// <summary>
    /// Derived only from ReleasedAt. ReleaseReason plays no part in it.
    /// </summary>
    public bool IsActive => ReleasedAt == null;
}

[Table("FgcmpiCertificates", Schema = "legal")]
public class FgcmpiCertificate : CompanyEntityBase<Guid>
{
    public Guid ProjectId { get; set; }

    [Required]
    [MaxLength(60)]
    public string Number { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? Scope { get; set; }

    public DateTime ObtainedAt { get; set; }

    /// <summary>
    /// Together with ObtainedAt, bounds the period the certificate is recorded as valid for.
    /// </summary>
    public DateTime ValidUntil { get; set; }

    public Guid? AttachmentId { get; set; }

    [MaxLength(300)]
    public string? Notes { get; set; }
}

//Audited override — "what is authorized, why, by whom" stays in the
//record. ApartmentId null = project-wide override.
[Table("FgcmpiOverrides", Schema = "legal")]
public class FgcmpiOverride : CompanyEntityBase<Guid>
{
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Null applies the override to the whole project.
    /// </summary>
    public Guid? ApartmentId { get; set; }

    [Required]
    [MaxLength(500)]
    public string Reason { get; set; } = string.Empty;

    [MaxLength(100)]
    public string AuthorizedBy { get; set; } = string.Empty;

    public DateTime AuthorizedAt { get; set; }

    /// <summary>
    /// Revocation is recorded in these fields, so the override row itself keeps the audit trail.
    /// </summary>
    public DateTime? RevokedAt { get; set; }

    [MaxLength(100)]
    public string? RevokedBy { get; set; }

    [MaxLength(500)]
    public string? RevokeReason { get; set; }
}
