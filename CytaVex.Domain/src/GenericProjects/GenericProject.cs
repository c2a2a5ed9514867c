/*
 * Stores a generic project with a name, an optional client link, a status and optional start and
 * end dates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.GenericProjects;

/// <summary>A company-side generic project.</summary>
[Table("GenericProjects", Schema = "projects")]
public class GenericProject : CompanyEntityBase<Guid>
{
    [Required][StringLength(200)] public string Name { get; set; } = string.Empty;
    [StringLength(300)] public string? Address { get; set; }
    public string? Description { get; set; }
    public Guid? ClientId { get; set; }
    public GenericProjectStatus Status { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// Computed and not stored. Only Planned and InProgress count as open, so any other status
    /// reads as closed.
    /// </summary>
    [NotMapped] public bool IsOpen => Status is GenericProjectStatus.Planned or GenericProjectStatus.InProgress;
}
