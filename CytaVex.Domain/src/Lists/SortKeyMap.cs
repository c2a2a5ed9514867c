/*
 * Maps sort keys to orderings that work on both database queries and in-memory rows. Each key
 * stores an expression form for IQueryable, so the provider can translate it, and a compiled
 * delegate for IEnumerable. A request resolves to a known key or falls back to a default, then
 * configured secondary keys and finally the mandatory tie-break are appended in the same
 * direction, giving a fully deterministic order. Configuration is fluent and validated as it is
 * built: the default is either a declared column or a composite order, never both.
 */
using System.Linq.Expressions;

namespace CytaVex.Lists;

public sealed class SortKeyMap<T>
{
    /// <summary>
    /// Ordinal comparison makes keys case-sensitive: "Name" and "name" are different columns.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries =
        new(StringComparer.Ordinal);

    private readonly List<Secondary> _secondaries = [];

    private readonly Func<IOrderedQueryable<T>, bool, IOrderedQueryable<T>> _tieBreakQuery;

    private readonly Func<IOrderedEnumerable<T>, bool, IOrderedEnumerable<T>> _tieBreakRows;

    private bool _defaultDescending;

    private Entry? _defaultOrder;

    private SortKeyMap(
        string defaultKey,
        Func<IOrderedQueryable<T>, bool, IOrderedQueryable<T>> tieBreakQuery,
        Func<IOrderedEnumerable<T>, bool, IOrderedEnumerable<T>> tieBreakRows)
    {
        if (string.IsNullOrWhiteSpace(defaultKey))
        {
            throw new ArgumentException("Une liste a un ordre par défaut.", nameof(defaultKey));
        }

        DefaultKey = defaultKey;
        _tieBreakQuery = tieBreakQuery;
        _tieBreakRows = tieBreakRows;
    }

    /// <summary>
    /// The only way to build a map, which guarantees every ordering ends with the tie-break.
    /// </summary>
    public static SortKeyMap<T> KeyedBy<TTie>(string defaultKey, Expression<Func<T, TTie>> tieBreak)
    {
        if (tieBreak is null)
        {
            throw new ArgumentNullException(nameof(tieBreak));
        }

        // Compiled once here and reused for every in-memory sort.
        var compiled = tieBreak.Compile();

        return new SortKeyMap<T>(
            defaultKey,
            (query, descending) => descending ? query.ThenByDescending(tieBreak) : query.ThenBy(tieBreak),
            (rows, descending) => descending ? rows.ThenByDescending(compiled) : rows.ThenBy(compiled));
    }

    public string DefaultKey { get; }

    /// <summary>
    /// Only affects falling back to the DefaultKey column; it cannot be combined with a composite
    /// default order.
    /// </summary>
    public SortKeyMap<T> DescendingByDefault()
    {
        if (_defaultOrder is not null)
        {
            throw new InvalidOperationException(
                $"L'ordre par défaut de {typeof(T).Name} porte déjà ses propres sens de lecture.");
        }

        _defaultDescending = true;

        return this;
    }

    public SortKeyMap<T> AddDefaultOrder(
        Func<IQueryable<T>, IOrderedQueryable<T>> orderQuery,
        Func<IEnumerable<T>, IOrderedEnumerable<T>> orderRows)
    {
        if (orderQuery is null)
        {
            throw new ArgumentNullException(nameof(orderQuery));
        }

        if (orderRows is null)
        {
            throw new ArgumentNullException(nameof(orderRows));
        }

        if (_defaultOrder is not null)
        {
            throw new InvalidOperationException(
                $"{typeof(T).Name} déclare deux fois son ordre par défaut.");
        }

        if (_defaultDescending)
        {
            throw new InvalidOperationException(
                $"L'ordre par défaut de {typeof(T).Name} porte déjà ses propres sens de lecture.");
        }

        if (_entries.ContainsKey(DefaultKey))
        {
            throw new ArgumentException(
                $"« {DefaultKey} » est déjà une colonne triable de {typeof(T).Name} : " +
                "un ordre composite ne se choisit pas depuis un en-tête.");
        }

        // The direction argument is discarded: a composite order carries its own directions.
        _defaultOrder = new Entry(
            (query, _) => orderQuery(query),
            (rows, _) => orderRows(rows));

        return this;
    }

    public SortKeyMap<T> ThenBy<TValue>(Expression<Func<T, TValue>> selector)
    {
        if (selector is null)
        {
            throw new ArgumentNullException(nameof(selector));
        }

        var compiled = selector.Compile();

        // Secondaries run in the order added, after the primary key and before the tie-break.
        _secondaries.Add(new Secondary(
            (query, descending) => descending ? query.ThenByDescending(selector) : query.ThenBy(selector),
            (rows, descending) => descending ? rows.ThenByDescending(compiled) : rows.ThenBy(compiled)));

        return this;
    }

    public IReadOnlyCollection<string> Keys => _entries.Keys;

    /// <summary>
    /// A null key returns false instead of reaching the dictionary, which would throw.
    /// </summary>
    public bool Has(string key) => key is not null && _entries.ContainsKey(key);

    public SortKeyMap<T> Add<TValue>(string key, Expression<Func<T, TValue>> selector)
    {
        if (selector is null)
        {
            throw new ArgumentNullException(nameof(selector));
        }

        var compiled = selector.Compile();

        Add(
            key,
            (query, descending) => descending ? query.OrderByDescending(selector) : query.OrderBy(selector),
            (rows, descending) => descending ? rows.OrderByDescending(compiled) : rows.OrderBy(compiled));

        return this;
    }

    private void Add(
        string key,
        Func<IQueryable<T>, bool, IOrderedQueryable<T>> orderQuery,
        Func<IEnumerable<T>, bool, IOrderedEnumerable<T>> orderRows)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("Une colonne triable a une clé.", nameof(key));
        }

        if (_entries.ContainsKey(key))
        {
            throw new ArgumentException($"La clé « {key} » est déclarée deux fois.", nameof(key));
        }

        // Guards the reverse declaration order of the check in AddDefaultOrder, so a header key
        // can never shadow the composite default.
        if (_defaultOrder is not null && string.Equals(key, DefaultKey, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"« {key} » est l'ordre composite par défaut de {typeof(T).Name} : " +
                "il ne se choisit pas depuis un en-tête.",
                nameof(key));
        }

        _entries[key] = new Entry(orderQuery, orderRows);
    }

    public SortKeyMap<T> AddNullsLast<TValue>(string key, Expression<Func<T, TValue>> selector)
    {
        if (selector is null)
        {
            throw new ArgumentNullException(nameof(selector));
        }

        // Builds "selector body == null" on the selector's own parameter; Expression.Constant
        // rejects null for a non-nullable value type, so TValue must accept null.
        var isEmpty = Expression.Lambda<Func<T, bool>>(Expression.Equal(selector.Body,
            Expression.Constant(null, typeof(TValue))), selector.Parameters);

        var emptyFirst = isEmpty.Compile();

        var value = selector.Compile();

        // Ordering by the null test first puts false before true, so nulls end last in both
        // directions; e.g. values 3, null, 1 sort descending as 3, 1, null and ascending as 1, 3,
        // null.
        Add(
            key,
            (query, descending) => descending
                ? query.OrderBy(isEmpty).ThenByDescending(selector)
                : query.OrderBy(isEmpty).ThenBy(selector),
            (rows, descending) => descending
                ? rows.OrderBy(emptyFirst).ThenByDescending(value)
                : rows.OrderBy(emptyFirst).ThenBy(value));

        return this;
    }

    /// <summary>
    /// A null request, or one with no key, takes the default ordering ascending unless configured
    /// otherwise.
    /// </summary>
    public IQueryable<T> Apply(IQueryable<T> query, ISortedRequest? request = null) =>
        Apply(query, request?.SortKey, request?.SortDescending ?? false);

    public IQueryable<T> Apply(IQueryable<T> query, ListSort? sort) =>
        Apply(query, sort?.Key, sort?.IsDescending ?? false);

    public IEnumerable<T> Apply(IEnumerable<T> rows, ListSort? sort)
    {
        var (entry, descending) = Resolve(sort?.Key, sort?.IsDescending ?? false);

        IOrderedEnumerable<T> ordered = entry.OrderRows(rows, descending);

        foreach (var then in _secondaries)
        {
            ordered = then.ThenRows(ordered, descending);
        }

        return _tieBreakRows(ordered, descending);
    }

    private IQueryable<T> Apply(IQueryable<T> query, string? key, bool descending)
    {
        var (entry, resolvedDescending) = Resolve(key, descending);

        var ordered = entry.OrderQuery(query, resolvedDescending);

        foreach (var then in _secondaries)
        {
            ordered = then.ThenQuery(ordered, resolvedDescending);
        }

        return _tieBreakQuery(ordered, resolvedDescending);
    }

    /// <summary>
    /// An unknown key is not an error: it falls back silently, and the requested direction is then
    /// ignored. With no composite default and DefaultKey "date" marked descending, key "x" sorts by
    /// date descending.
    /// </summary>
    private (Entry Entry, bool Descending) Resolve(string? key, bool descending)
    {
        if (key is not null && _entries.TryGetValue(key, out var known))
        {
            return (known, descending);
        }

        if (_defaultOrder is not null)
        {
            // A composite default is always applied with direction false, so secondaries and
            // tie-break run ascending too.
            return (_defaultOrder, false);
        }

        // Thrown only at sort time if DefaultKey was never declared; the message lists the
        // declared keys.
        if (!_entries.TryGetValue(DefaultKey, out var fallback))
        {
            throw new InvalidOperationException(
                $"L'ordre par défaut « {DefaultKey} » de {typeof(T).Name} n'est pas une clé déclarée " +
                $"({string.Join(", ", _entries.Keys)}).");
        }

        return (fallback, _defaultDescending);
    }

    /// <summary>
    /// Pairs the query and in-memory forms of one primary ordering; the bool is the descending
    /// flag.
    /// </summary>
    private sealed record Entry(
        Func<IQueryable<T>, bool, IOrderedQueryable<T>> OrderQuery,
        Func<IEnumerable<T>, bool, IOrderedEnumerable<T>> OrderRows);

    private sealed record Secondary(
        Func<IOrderedQueryable<T>, bool, IOrderedQueryable<T>> ThenQuery,
        Func<IOrderedEnumerable<T>, bool, IOrderedEnumerable<T>> ThenRows);
}
