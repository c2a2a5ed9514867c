using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>
/// A company's e-mail template. Key names the system template it overrides; an empty Key is a
/// free template.
/// </summary>
[Table("EmailTemplates", Schema = "crm")]
public class EmailTemplate : CompanyEntityBase<Guid>
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
}
