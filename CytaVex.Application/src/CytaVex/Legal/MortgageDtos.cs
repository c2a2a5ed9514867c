/*
 * Two mortgage shapes: MortgageDto is a read view with project and apartment display names and
 * release details, while SaveMortgageDto holds only ids, the editable fields and a row version,
 * and implements IHasConcurrencyToken.
 */
using CytaVex.Domain;

namespace CytaVex.Legal;

public sealed class MortgageDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// A null ApartmentId leaves the mortgage tied only to ProjectId, which is not nullable.
    /// </summary>
    public Guid? ApartmentId { get; set; }
    public string? ApartmentName { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public Guid? CreditFileId { get; set; }
    public string BeneficiaryName { get; set; } = string.Empty;
    public int Rank { get; set; }
    public decimal GuaranteedAmount { get; set; }
    public DateTime InscribedAt { get; set; }
    public string? RegistryReference { get; set; }
    public Guid? AttachmentId { get; set; }
    public DateTime? ReleasedAt { get; set; }
    public MortgageReleaseReason? ReleaseReason { get; set; }
    /// <summary>
    /// IsActive is a separate property; nothing here derives it from ReleasedAt.
    /// </summary>
    public bool IsActive { get; set; }
}

public sealed class SaveMortgageDto : IHasConcurrencyToken
{
    public Guid Id { get; set; }
    public Guid? ApartmentId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? CreditFileId { get; set; }
    public string BeneficiaryName { get; set; } = string.Empty;
    public int Rank { get; set; } = 1;
    public decimal GuaranteedAmount { get; set; }
    /// <summary>
    /// DateTime.Today is read when each instance is created, giving that local date at midnight.
    /// </summary>
    public DateTime InscribedAt { get; set; } = DateTime.Today;
    public string? RegistryReference { get; set; }
    public Guid? AttachmentId { get; set; }

    public byte[]? RowVersion { get; set; }
}
