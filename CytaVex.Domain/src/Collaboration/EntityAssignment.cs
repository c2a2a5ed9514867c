using System;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// A user assigned to a record (its owner or a collaborator). SubjectType is kept lowercased.
/// </summary>
[Table("EntityAssignments", Schema = "collab")]
public class EntityAssignment : CompanyEntityBase<Guid>
{
    public string SubjectType { get; set; }
    public Guid SubjectId { get; set; }
    public long UserId { get; set; }
    public EntityAssignmentRole Role { get; set; }
    public long? AssignedByUserId { get; set; }
    public DateTime AssignedAt { get; set; }

    [NotMapped]
    public EntityRef Subject
    {
        get => new(SubjectType, SubjectId);
        set
        {
            SubjectType = (value.EntityType ?? string.Empty).Trim().ToLowerInvariant();
            SubjectId = value.Id;
        }
    }
}
