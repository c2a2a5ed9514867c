/*
 * Data shapes for certificates tied to projects: a read model with number, scope, validity dates
 * and status flags, a save model that carries a concurrency token, and the result of a coverage
 * check.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Legal;

public sealed class FgcmpiCertificateDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public string? Scope { get; set; }
    public DateTime ObtainedAt { get; set; }
    public DateTime ValidUntil { get; set; }
    public Guid? AttachmentId { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// These flags are plain settable properties and are not computed in this class.
    /// </summary>
    public bool IsValidToday { get; set; }
    public bool IsExpiringSoon { get; set; }
}

public sealed class SaveFgcmpiCertificateDto : IHasConcurrencyToken
{
    /// <summary>
    /// Required by IHasConcurrencyToken.
    /// </summary>
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string? Scope { get; set; }
    /// <summary>
    /// A new save model defaults to obtained today and valid for one year, e.g. obtained on the
    /// 10th of a month, valid until the 10th of that month next year.
    /// </summary>
    public DateTime ObtainedAt { get; set; } = DateTime.Today;
    public DateTime ValidUntil { get; set; } = DateTime.Today.AddYears(1);
    public Guid? AttachmentId { get; set; }
    public string? Notes { get; set; }
}

public sealed class FgcmpiCheckDto
{
    public bool IsCovered { get; set; }
    public string? CertificateNumber { get; set; }
    public DateTime? ValidUntil { get; set; }
    public bool IsOverridden { get; set; }
}
