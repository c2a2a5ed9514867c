using CytaVex.Enums;

namespace CytaVex.Projects;

/// <summary>
/// One unit found by the advanced project search: its project, kind, name, status and payment
/// figures, with the unit's own DTO to open it.
/// </summary>
public class SearchProjectEntityModel
{
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public ProjectEntityType EntityType { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public Status Status { get; set; }
    public decimal TotalPrice { get; set; }
    public decimal TotalPayment { get; set; }
    public decimal RestOfPayments { get; set; }
    public object Dto { get; set; }
}
