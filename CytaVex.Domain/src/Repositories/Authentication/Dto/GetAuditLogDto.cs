using System;

namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// One line of the audit journal, with the name of the user who acted.
/// </summary>
public class GetAuditLogDto
{
    public long Id { get; set; }
    public long UserId { get; set; }
    /// <summary>The method (or action) that was recorded.</summary>
    public string Name { get; set; }
    public string UserName { get; set; }
    public string ServiceName { get; set; }
    public DateTime Time { get; set; }
    public string EntityName { get; set; }
    public string EntityId { get; set; }
    public string ChangesJson { get; set; }
    public string ChangeKind { get; set; }
    public string Origin { get; set; }
}
