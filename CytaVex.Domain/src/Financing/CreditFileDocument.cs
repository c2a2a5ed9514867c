/*
 * Records one required piece of a credit file, linked by CreditFileId, and whether it was provided
 * or marked not applicable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>One required piece of a credit file. <see cref="AttachmentId"/>
/// references a stored file.</summary>
[Table("CreditFileDocuments", Schema = "financing")]
public class CreditFileDocument : CompanyEntityBase<Guid>
{
    public Guid CreditFileId { get; set; }
    [Required][MaxLength(150)] public string Name { get; set; } = string.Empty;
    /// <summary>
    /// New pieces get 7 days unless set.
    /// </summary>
    public int DueDays { get; set; } = 7;
    public bool IsProvided { get; set; }
    public DateTime? ProvidedAt { get; set; }
    public Guid? AttachmentId { get; set; }
    public bool IsNotApplicable { get; set; }
    [MaxLength(300)] public string? NotApplicableReason { get; set; }
    /// <summary>
    /// Pending only while neither flag is set. A piece marked not applicable is not pending even
    /// though nothing was provided.
    /// </summary>
    public bool IsPending => !IsProvided && !IsNotApplicable;
}
