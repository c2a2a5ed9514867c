using System;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Domain;

/// <summary>
/// A document model a company wrote itself (own-…), for one subject: its editor blocks, the
/// template body compiled from them, and its page setup.
/// </summary>
[Table("CompanyDocument", Schema = "print")]
public class CompanyDocument : CompanyEntityBase<Guid>
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string SubjectKey { get; set; }
    /// <summary>The Fluid template the renderer reads.</summary>
    public string Body { get; set; }
    /// <summary>The editor's blocks, serialized.</summary>
    public string Blocks { get; set; }
    public string Page { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
