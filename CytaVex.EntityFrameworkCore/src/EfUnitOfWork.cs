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
            // The save and the draining of the changes it recorded are one turn on the context.
            var (saved, changes) = await _context.Turns.RunAsync(async () => (await _context.SaveChangesAsync().ConfigureAwait(false), _context.DrainChanges()));
            if (_realtime is not null) await _realtime.PublishAsync(changes);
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
            return new JoinedTransaction(ambient, _context.Turns);
        }

        // The caller owns this transaction. Disposing it without CommitAsync rolls it back. Opening,
        // committing and rolling back take their turn on the context as its queries do.
        return new EfUnitOfWorkTransaction(await _context.Turns.RunAsync(() => _context.Database.BeginTransactionAsync()), _context);
    }

    private sealed class JoinedTransaction : IUnitOfWorkTransaction
    {
        private readonly Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction _ambient;
        private readonly ContextTurns _turns;

        public JoinedTransaction(Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction ambient, ContextTurns turns)
        {
            _ambient = ambient;
            _turns = turns;
        }

        // Commit of an ambient transaction is owned by that transaction's own owner.
        public Task CommitAsync() => Task.CompletedTask;

        public Task RollbackAsync() => _turns.RunAsync(() => _ambient.RollbackAsync());

        /// <summary>
        /// Disposal belongs to whoever opened the ambient transaction.
        /// </summary>
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    private sealed class EfUnitOfWorkTransaction : IUnitOfWorkTransaction
    {
        private readonly Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction _transaction;
        private readonly PlatformDbContext _context;
        private bool _committed;

        public EfUnitOfWorkTransaction(Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction, PlatformDbContext context)
        {
            _transaction = transaction;
            _context = context;
        }

        public async Task CommitAsync()
        {
            await _context.Turns.RunAsync(() => _transaction.CommitAsync());
            _committed = true;
        }

        // A unit rolled back leaves nothing behind either: the rows its saves wrote are gone, so
        // the context forgets them too.
        public Task RollbackAsync() => _context.Turns.RunAsync(async () =>
        {
            await _transaction.RollbackAsync().ConfigureAwait(false);
            _context.ForgetChanges();
        });

        public async ValueTask DisposeAsync() => await _context.Turns.RunAsync(async () =>
        {
            await _transaction.DisposeAsync().ConfigureAwait(false);
            if (!_committed) _context.ForgetChanges();
        });
    }
}
