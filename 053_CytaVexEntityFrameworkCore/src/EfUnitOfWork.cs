using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Realtime;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Default IUnitOfWork over EF Core. Backed by the shared PlatformDbContext, so
/// SaveChangesAsync persists the writes a command accumulates and BeginTransactionAsync
/// opens the one transaction those writes join. The changes a save recorded go to the realtime
/// bus, when the program has one, once the database confirmed them.
/// </summary>
public sealed class EfUnitOfWork : IUnitOfWork
{
    private readonly PlatformDbContext _context;
    private readonly IRealtimeBus _realtime;

    public EfUnitOfWork(PlatformDbContext context, IRealtimeBus realtime = null)
    {
        _context = context;
        _realtime = realtime;
    }

    public async Task<int> SaveChangesAsync()
    {
        try
        {
            var saved = await _context.SaveChangesAsync();
            if (_realtime is not null) await _realtime.PublishAsync(_context.DrainChanges());
            return saved;
        }
        catch (DbUpdateConcurrencyException)
        {
            // Only concurrency conflicts become the user-facing AppException. Every other failure
            // propagates unchanged.
            throw StaleEdit();
        }
    }

    public int SaveChanges()
    {
        try
        {
            return _context.SaveChanges();
        }
        catch (DbUpdateConcurrencyException)
        {
            throw StaleEdit();
        }
    }

    private static AppException StaleEdit() =>
        new("Cet enregistrement a été modifié par un autre utilisateur. Rechargez la page et réessayez.");

    // If a transaction is already open on the context, join it rather than nest
    // (EF Core doesn't nest transactions). Otherwise open our own EF transaction.
    public async Task<IUnitOfWorkTransaction> BeginTransactionAsync()
    {
        var ambient = _context.Database.CurrentTransaction;
        if (ambient is not null)
        {
            // Commit and dispose do nothing here, but rollback aborts the whole ambient
            // transaction, including the outer owner's writes.
            return new JoinedTransaction(ambient);
        }

        // The caller owns this transaction. Disposing it without CommitAsync rolls it back.
        return new EfUnitOfWorkTransaction(await _context.Database.BeginTransactionAsync());
    }

    private sealed class JoinedTransaction : IUnitOfWorkTransaction
    {
        private readonly Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction _ambient;

        public JoinedTransaction(Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction ambient)
        {
            _ambient = ambient;
        }

        // Commit of an ambient transaction is owned by that transaction's own owner.
        public Task CommitAsync() => Task.CompletedTask;

        public Task RollbackAsync() => _ambient.RollbackAsync();

        /// <summary>
        /// Disposal belongs to whoever opened the ambient transaction.
        /// </summary>
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    private sealed class EfUnitOfWorkTransaction : IUnitOfWorkTransaction
    {
        private readonly Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction _transaction;

        public EfUnitOfWorkTransaction(Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction)
        {
            _transaction = transaction;
        }

        public Task CommitAsync() => _transaction.CommitAsync();

        public Task RollbackAsync() => _transaction.RollbackAsync();

        public ValueTask DisposeAsync() => _transaction.DisposeAsync();
    }
}
