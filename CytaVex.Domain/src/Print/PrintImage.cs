using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Print;

/// <summary>A named image (logo, stamp, signature) the document templates can show; the bytes are a stored file.</summary>
[Table("PrintImage", Schema = "print")]
public class PrintImage : CompanyEntityBase<Guid>
{
    [Required, MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    public Guid FileId { get; set; }

    public DateTime LastUpdateTime { get; set; }
}
