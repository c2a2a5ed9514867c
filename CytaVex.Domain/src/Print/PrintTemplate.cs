using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Print;

/// <summary>
/// A company's own version of a shipped document template: its Liquid body, the blocks it was
/// composed from, and its page setup. Without a row the shipped template is used.
/// </summary>
[Table("PrintTemplate", Schema = "print")]
public class PrintTemplate : CompanyEntityBase<Guid>
{
    [Required, MaxLength(100)]
    public string DocumentKey { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    /// <summary>The blocks of the visual editor, serialised; null for a body edited by hand.</summary>
    public string? Blocks { get; set; }

    /// <summary>Page size, orientation and margins, as the page geometry writes them.</summary>
    [MaxLength(200)]
    public string? Page { get; set; }

    public DateTime LastUpdateTime { get; set; }
}
