using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>A per-bank piece of the request the buyer must assemble before a
/// credit file is constituted.</summary>
[Table("BankDocumentTemplates", Schema = "financing")]
public class BankDocumentTemplate : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Each bank has its own list of pieces, ordered by Order.
    /// </summary>
    public Guid BankId { get; set; }
    [Required][MaxLength(150)] public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Days the buyer has to supply the piece; new templates default to 7.
    /// </summary>
    public int DueDays { get; set; } = 7;
    public int Order { get; set; }
}
