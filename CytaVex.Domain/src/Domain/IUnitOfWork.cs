using System;
using System.Threading.Tasks;

namespace CytaVex.Domain
{
    /// <summary>
    /// Atomic unit of work. Wraps changes in a database transaction to guarantee
    /// atomicity: if any operation fails, no partial modifications remain.
    /// Use it for operations creating multiple entities (master record, replicas,
    /// log entries, etc.).
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>
        /// Returns the number of rows written.
        /// </summary>
        Task<int> SaveChangesAsync();
        int SaveChanges();
        /// <summary>
        /// Dispose without commit leaves nothing to keep, so commit explicitly.
        /// </summary>
        Task<IUnitOfWorkTransaction> BeginTransactionAsync();
    }

    /// <summary>
    /// Represents a running database transaction. Commit() validates changes,
    /// Rollback() cancels them, and Dispose() releases the connection.
    /// </summary>
    public interface IUnitOfWorkTransaction : IAsyncDisposable
    {
        /// <summary>
        /// Commit only after every save in the unit succeeded.
        /// </summary>
        Task CommitAsync();
        Task RollbackAsync();
    }
}
