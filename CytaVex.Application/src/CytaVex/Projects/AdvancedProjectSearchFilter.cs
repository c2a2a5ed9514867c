using CytaVex.Enums;

namespace CytaVex.Projects;

/// <summary>
/// The criteria of the advanced search over projects and their units; an empty list does not
/// filter, and sizes or prices of 0 mean no bound.
/// </summary>
public class AdvancedProjectSearchFilter
{
    public List<ProjectEntityType> EntityTypes { get; set; } = new();
    public List<Guid> ProjectIds { get; set; } = new();
    public List<string> BlocNames { get; set; } = new();
    public List<string> FloorNames { get; set; } = new();
    public List<Guid> ClientIds { get; set; } = new();
    public List<Status> StatusTypes { get; set; } = new();
    public double MinSize { get; set; }
    public double MaxSize { get; set; }
    public decimal MinPrice { get; set; }
    public decimal MaxPrice { get; set; }
    public List<Guid> ApartmentModeIds { get; set; } = new();
    public List<Guid> ApartmentFacadeIds { get; set; } = new();
    public List<Guid> ApartmentTypeIds { get; set; } = new();
}
