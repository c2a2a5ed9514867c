using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>One disbursement milestone on a credit file. <see cref="MilestoneId"/>
/// is an optional link to a cash-receipting milestone.</summary>
[Table("CreditTranches", Schema = "financing")]
public class CreditTranche : CompanyEntityBase<Guid>
{
    /// <summary>
    /// A tranche left without DisbursedAt has not been paid out yet.
    /// </summary>
    public Guid CreditFileId { get; set; }
    [Required][MaxLength(150)] public string Label { get; set; } = string.Empty;
    /// <summary>Display order within the file.</summary>
    public int Order { get; set; }
    public decimal Amount { get; set; }
    public Guid? MilestoneId { get; set; }
    /// <summary>The date the tranche counts as disbursed.</summary>
    public DateTime? DisbursedAt { get; set; }
    /// <summary>Paid out: a disbursement date is set.</summary>
    [NotMapped]
    public bool IsDisbursed => DisbursedAt != null;
    /// <summary>The amount actually received for this tranche, when it differs
    /// from <see cref="Amount"/>.</summary>
    public decimal? ReceivedAmount { get; set; }
    /// <summary>Money received for this tranche beyond what it was owed.</summary>
    public decimal ExcessAmount { get; set; }
    /// <summary>
    /// The last time this tranche's disbursement was cancelled, if any.
    /// </summary>
    public DateTime? LastCancelledAt { get; set; }
}
