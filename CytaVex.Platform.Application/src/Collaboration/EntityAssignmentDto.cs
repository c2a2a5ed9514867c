using CytaVex.Modularity;
using System;

namespace CytaVex.Collaboration;

/// <summary>
/// One collaborator assigned to an entity, with the assignment role and date.
/// </summary>
public sealed record EntityAssignmentDto(
    EntityRef Subject,
    long UserId,
    string UserName,
    EntityAssignmentRole Role,
    DateTime AssignedAt);
