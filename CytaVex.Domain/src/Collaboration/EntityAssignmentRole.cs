namespace CytaVex.Collaboration;

/// <summary>
/// Roles a person holds on an assigned subject, as stored numbers.
/// </summary>
public enum EntityAssignmentRole
{
    /// <summary>
    /// Values are explicit, so keep them fixed once rows hold them.
    /// </summary>
    Owner = 0,
    Collaborator = 1,

    /// <summary>The owner, as the CRM calls the one who leads a client.</summary>
    Lead = Owner,
}
