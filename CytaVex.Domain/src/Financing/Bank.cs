using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>A lending bank, with the documents it asks for in a credit file.</summary>
[Table("Banks", Schema = "financing")]
public class Bank : CompanyEntityBase<Guid>
{
    [Required, MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(50)]
    public string? ShortName { get; set; }

    public bool IsActive { get; set; } = true;

    public List<BankDocumentTemplate> DocumentTemplates { get; set; } = new();
}
