/*
 * Writes audit log rows through the shared context, stamping each with AuditOrigin.Current and a
 * UTC time when none is given. Each method adds one row and saves at once, so any other changes
 * pending on the same context are committed with it.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;

namespace CytaVex.EntityFrameworkCore.Services;

public class EfAuditService : IAuditService
{
    private readonly PlatformDbContext _context;
    private readonly ICurrentUser? _currentUser;

    public EfAuditService(PlatformDbContext context, ICurrentUser? currentUser = null)
    {
        _context = context;
        _currentUser = currentUser;
    }

    /// <summary>
    /// An explicit executionTime is stored as given, without conversion to UTC.
    /// </summary>
    public async Task SaveAsync(string methodName, string serviceName, long? userId = null, DateTime? executionTime = null)
    {
        _context.AuditLogs.Add(new AuditLog
        {
            MethodName = methodName,
            ServiceName = serviceName,
            UserId = userId,
            ExecutionTime = executionTime ?? DateTime.UtcNow,
            Origin = AuditOrigin.Current
        });
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Logs a read of one entity; the user comes from the injected ICurrentUser and stays null when
    /// none was supplied.
    /// </summary>
    public async Task RecordAccessAsync(string entityName, string entityId, string methodName)
    {
        _context.AuditLogs.Add(new AuditLog
        {
            UserId = _currentUser?.UserId,
            ServiceName = "EntityAccess",
            MethodName = methodName,
            ExecutionTime = DateTime.UtcNow,
            EntityName = entityName,
            EntityId = entityId,
            ChangeKind = "Read",
            Origin = AuditOrigin.Current
        });
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Synchronous twin of SaveAsync, with the same fields and defaults.
    /// </summary>
    public void Save(string methodName, string serviceName, long? userId = null, DateTime? executionTime = null)
    {
        _context.AuditLogs.Add(new AuditLog
        {
            MethodName = methodName,
            ServiceName = serviceName,
            UserId = userId,
            ExecutionTime = executionTime ?? DateTime.UtcNow,
            Origin = AuditOrigin.Current
        });
        _context.SaveChanges();
    }
}
