/*
 * Stands in for ABP's audit store, as set in cytaVexCoreModule. It drops audit entries for methods
 * whose name holds "Get", stamps the rest with the current user id and a short label, then inserts
 * them. Save and SaveAsync repeat the same steps and must be kept alike.
 */
using Abp.Auditing;
using Abp.Domain.Repositories;
using System.Linq;
using System;
using System.Threading.Tasks;
using Abp.Extensions;

namespace cytaVex.Repositories.Authentication.Dto;

public class CustomAuditingStore : IAuditingStore
{
    private readonly IRepository<AuditLog, long> _auditLogRepository;

    private readonly IUserRepository _userRepository;

    public CustomAuditingStore(IRepository<AuditLog, long> auditLogRepository, IUserRepository userRepository)
    {
        _auditLogRepository = auditLogRepository;
        _userRepository = userRepository;
    }

    public void Save(AuditInfo auditInfo)
    {
        // This is a case-sensitive substring test, so GetAllAsync and also TryGetItem are skipped,
        // while getItem is kept.
        if (auditInfo.MethodName.Contains("Get"))
        {
            return;
        }

        var auditLog = AuditLog.CreateFromAuditInfo(auditInfo);
        auditLog.UserId = _userRepository.GetUserId();

        // e.g. CreateProjectAsync on cytaVex.Projects.ProjectAppService gives "CreateProject -
        // Projects".
        auditLog.CustomData = $"{auditLog.MethodName.Replace("Async", "")} - {auditLog.ServiceName.Replace("cytaVex.", "").Split('.').FirstOrDefault()}";
        _auditLogRepository.Insert(auditLog);
    }

    public async Task SaveAsync(AuditInfo auditInfo)
    {
        if (auditInfo.MethodName.Contains("Get"))
        {
            return;
        }

        var auditLog = AuditLog.CreateFromAuditInfo(auditInfo);
        auditLog.UserId = _userRepository.GetUserId();

        // A service name without the cytaVex. prefix, such as Abp.Foo.Bar, gives its first
        // segment, Abp.
        auditLog.CustomData = $"{auditLog.MethodName.Replace("Async", "")} - {auditLog.ServiceName.Replace("cytaVex.", "").Split('.').FirstOrDefault()}";
        await _auditLogRepository.InsertAsync(auditLog);
    }
}
