#pragma warning disable EF1001 // the query provider is EF's one hook on every query a context runs
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Lets the operations on one context reach the database one at a time. A screen's scope has one
/// context, and the screen's commands and reloads are not awaited one after the other (a reload
/// started with "_ = LoadAsync()", a command clicked while it runs): a query or save started while
/// another is in progress waits for its turn instead of failing with "A second operation was started
/// on this context instance". An operation started from inside the one that has the turn (the same
/// flow) goes on at once. A turn is released without the UI thread, so a wait on it always ends.
/// </summary>
internal sealed class ContextTurns
{
    private readonly SemaphoreSlim _turn = new(1, 1);
    private readonly AsyncLocal<bool> _inside = new();

    public async Task<T> RunAsync<T>(Func<Task<T>> operation)
    {
        if (_inside.Value)
            return await operation().ConfigureAwait(false);

        await _turn.WaitAsync().ConfigureAwait(false);
        _inside.Value = true;
        try
        {
            return await operation().ConfigureAwait(false);
        }
        finally
        {
            _inside.Value = false;
            _turn.Release();
        }
    }

    public Task RunAsync(Func<Task> operation) =>
        RunAsync(async () => { await operation().ConfigureAwait(false); return true; });

    public T Run<T>(Func<T> operation)
    {
        if (_inside.Value)
            return operation();

        _turn.Wait();
        _inside.Value = true;
        try
        {
            return operation();
        }
        finally
        {
            _inside.Value = false;
            _turn.Release();
        }
    }

    /// <summary>Rows read one by one keep the turn from the first row until the reader is done.</summary>
    public IEnumerable<T> Hold<T>(IEnumerable<T> rows)
    {
        var entered = !_inside.Value;
        if (entered)
        {
            _turn.Wait();
            _inside.Value = true;
        }
        try
        {
            foreach (var row in rows)
                yield return row;
        }
        finally
        {
            if (entered)
            {
                _inside.Value = false;
                _turn.Release();
            }
        }
    }

    public async IAsyncEnumerable<T> HoldAsync<T>(IAsyncEnumerable<T> rows, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var entered = !_inside.Value;
        if (entered)
            await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await foreach (var row in rows.WithCancellation(cancellationToken).ConfigureAwait(false))
                yield return row;
        }
        finally
        {
            if (entered)
                _turn.Release();
        }
    }
}

/// <summary>
/// The query provider of <see cref="PlatformDbContext"/>: every query the context runs (lists,
/// single rows, counts, bulk updates) takes its turn on the context's <see cref="ContextTurns"/>.
/// </summary>
internal sealed class TurnTakingQueryProvider : EntityQueryProvider
{
    private static readonly MethodInfo RunAsyncOf = typeof(ContextTurns).GetMethods()
        .Single(m => m.Name == nameof(ContextTurns.RunAsync) && m.IsGenericMethodDefinition);
    private static readonly MethodInfo HoldOf = typeof(ContextTurns).GetMethod(nameof(ContextTurns.Hold))!;
    private static readonly MethodInfo HoldAsyncOf = typeof(ContextTurns).GetMethod(nameof(ContextTurns.HoldAsync))!;

    private readonly ContextTurns _turns;

    public TurnTakingQueryProvider(IQueryCompiler queryCompiler, ICurrentDbContext currentContext)
        : base(queryCompiler)
    {
        _turns = ((PlatformDbContext)currentContext.Context).Turns;
    }

    public override TResult Execute<TResult>(Expression expression)
    {
        if (RowsOf(typeof(TResult), typeof(IEnumerable<>)) is { } row)
            return (TResult)HoldOf.MakeGenericMethod(row).Invoke(_turns, [base.Execute<TResult>(expression)])!;
        return _turns.Run(() => base.Execute<TResult>(expression));
    }

    public override object Execute(Expression expression) => _turns.Run(() => base.Execute(expression));

    public override TResult ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken = default)
    {
        if (RowsOf(typeof(TResult), typeof(IAsyncEnumerable<>)) is { } row)
            return (TResult)HoldAsyncOf.MakeGenericMethod(row).Invoke(_turns, [base.ExecuteAsync<TResult>(expression, cancellationToken), cancellationToken])!;

        // A single result (FirstAsync, CountAsync, ExecuteUpdateAsync...) starts when called, so it
        // is only called once the turn is taken.
        if (RowsOf(typeof(TResult), typeof(Task<>)) is { } result)
        {
            Func<TResult> run = () => base.ExecuteAsync<TResult>(expression, cancellationToken);
            return (TResult)RunAsyncOf.MakeGenericMethod(result).Invoke(_turns, [run])!;
        }

        return base.ExecuteAsync<TResult>(expression, cancellationToken);
    }

    private static Type RowsOf(Type type, Type generic) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == generic ? type.GetGenericArguments()[0] : null;
}
