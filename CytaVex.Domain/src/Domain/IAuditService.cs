using System;
using System.Threading.Tasks;

namespace CytaVex.Domain;

public interface IAuditService
{
    /// <summary>
    /// Both overloads record the same entry; userId and executionTime are optional and may be left
    /// null.
    /// </summary>
    Task SaveAsync(string methodName, string serviceName, long? userId = null, DateTime? executionTime = null);
    void Save(string methodName, string serviceName, long? userId = null, DateTime? executionTime = null);

    /// <summary>
    /// Record one read, the counterpart of an audit on a change.
    /// </summary>
    Task RecordAccessAsync(string entityName, string entityId, string methodName);
}
