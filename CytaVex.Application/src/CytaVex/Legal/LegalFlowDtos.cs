/*
 * Data shapes for legal sale chains. A chain carries its ordered steps, the step marked current,
 * and late and critical flags, with each step holding its reached date, warning days and waiting
 * count. A filter narrows chain listings by notary, current step, project, lateness and closure.
 * Notary address-book entries and guarantee-certificate overrides complete the set, and the only
 * computed member is the override's revocation flag.
 */
namespace CytaVex.Legal;

/// <summary>
/// Détail d'un step d'une chaîne + calcul du statut (en retard / critique).
/// </summary>
public sealed class LegalStepDto
{
    public Guid Id { get; set; }
    public LegalStepKind Kind { get; set; }
    public int Order { get; set; }
    public DateTime? ReachedAt { get; set; }
    public Guid? AttachmentId { get; set; }
    /// <summary>
    /// WarnDays is only stored here, and the flags below are plain settable values that nothing in
    /// this class derives from it or from ReachedAt.
    /// </summary>
    public int WarnDays { get; set; }

    public bool IsReached { get; set; }
    public bool IsCurrent { get; set; }
    public bool IsLate { get; set; }
    public bool IsCritical { get; set; }
    public int DaysWaiting { get; set; }
}

public sealed class LegalChainDto
{
    public Guid Id { get; set; }
    public Guid ApartmentId { get; set; }
    public Guid ClientId { get; set; }
    public Guid? ProjectId { get; set; }
    public Guid? NotaryId { get; set; }
    public string? NotaryName { get; set; }
    public LegalChainKind Kind { get; set; }
    public LegalChainStatus Status { get; set; }
    public string? ClosureReason { get; set; }
    /// <summary>
    /// Steps starts as an empty list, so a freshly built chain can be iterated without a null
    /// check.
    /// </summary>
    public List<LegalStepDto> Steps { get; set; } = [];
    /// <summary>
    /// CurrentStep is a separate reference that is not computed from Steps here, and it stays null
    /// unless assigned.
    /// </summary>
    public LegalStepDto? CurrentStep { get; set; }
    public bool IsLate { get; set; }
    public bool IsCritical { get; set; }
    public string ApartmentName { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
}

/// <summary>
/// Filtres globaux pour les vues « transverses » (Notaire, Chef de projet, Directeur).
/// </summary>
public sealed class LegalChainFilterDto
{
    public Guid? NotaryId { get; set; }
    public LegalStepKind? CurrentStep { get; set; }
    public Guid? ProjectId { get; set; }
    /// <summary>
    /// Both booleans default to false, so a new filter has LateOnly and IncludeClosed switched off.
    /// </summary>
    public bool LateOnly { get; set; }
    public bool IncludeClosed { get; set; }
}

/// <summary>A notary of the company's address book.</summary>
public class NotaryDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Office { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// IsActive defaults to true, so a newly built notary counts as active unless it is set
    /// otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>A sale authorised without a valid guarantee certificate, and its revocation.</summary>
public class FgcmpiOverrideDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public Guid? ApartmentId { get; set; }
    public string ApartmentName { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string AuthorizedBy { get; set; } = string.Empty;
    public DateTime AuthorizedAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public string RevokedBy { get; set; }
    public string RevokeReason { get; set; }
    /// <summary>
    /// Only RevokedAt decides IsRevoked, so an override with RevokedAt set but RevokedBy null still
    /// counts as revoked.
    /// </summary>
    public bool IsRevoked => RevokedAt.HasValue;
}
