using System;

namespace CytaVex.Domain;

/// <summary>
/// One line of the audit journal: an act of a service, or a change or read of a record.
/// </summary>
public class AuditLog
{
    public long Id { get; set; }
    public long? UserId { get; set; }
    public string ServiceName { get; set; }
    public string MethodName { get; set; }
    public DateTime ExecutionTime { get; set; }
    /// <summary>
    /// Text, so it holds Guid, long or int keys alike.
    /// </summary>
    public string EntityId { get; set; }
    public string EntityName { get; set; }
    public string ChangesJson { get; set; }
    /// <summary>Created, Updated, Deleted or Read.</summary>
    public string ChangeKind { get; set; }
    /// <summary>
    /// Who the act came through (e.g. <see cref="AuditOrigins.Assistant"/>), null for the user.
    /// </summary>
    public string Origin { get; set; }
}
