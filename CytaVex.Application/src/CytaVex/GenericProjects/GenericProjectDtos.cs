/*
 * Data shapes for generic projects: the read form adds the client name and an open flag, and the
 * save form carries only editable fields.
 */
namespace CytaVex.GenericProjects;

public class GenericProjectDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string Address { get; set; }
    public string Description { get; set; }
    public Guid? ClientId { get; set; }
    public string ClientName { get; set; }
    public GenericProjectStatus Status { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public bool IsOpen { get; set; }
}

/// <summary>Creates (empty Id) or updates a generic project.</summary>
public class SaveGenericProjectDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string Address { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Optional, so a project can exist without a client.
    /// </summary>
    public Guid? ClientId { get; set; }
    public GenericProjectStatus Status { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
