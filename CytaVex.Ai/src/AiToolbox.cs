namespace CytaVex.Ai;

using CytaVex.Modularity;

/// <summary>
/// What the assistant is allowed to call — and nothing more.
///
/// Two fences, and the second one is the point.
///
/// The manifest fence says which capabilities a tenant has. The permission
/// fence says which of those THIS user has: an administrator of one branch
/// is not an administrator of another, and a facility never becomes one of
/// the properties.
///
/// So the assistant's reach is not its reasoning — it is this structure. It
/// can only ask for what can be handled, and every tool it owns resolves its
/// answer through that user's scoping, exactly as the interface does. Nothing
/// here grants a right; it only withholds what would have been denied anyway.
/// </summary>
public sealed class AiToolbox
{
    /// <summary>
    /// Cap applied by CallAsync to any answer that is neither refused nor asking for more
    /// precision; a 350-row result goes back as its first 200 rows, marked truncated.
    /// </summary>
    public const int MaxRows = 200;

    readonly Func<string, bool> _hasPermission;
    /// <summary>
    /// Keyed without regard to case, so "Bail" and "bail" are one tool and the later registration
    /// replaces the earlier one.
    /// </summary>
    readonly Dictionary<string, IAiTool> _tools = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, AiToolDomain> _domainOf = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Order matters: it is the order the assistant is shown them in, and
    /// therefore the order it reaches for one of them. Registered domain by
    /// domain, so it is the order of the building.
    /// </summary>
    readonly List<AiToolDomain> _domains = [];

    public AiToolbox(Func<string, bool> hasPermission) => _hasPermission = hasPermission;

    /// <summary>
    /// Every tool, whether or not this user may call it.
    /// </summary>
    public IReadOnlyCollection<IAiTool> Tools => _tools.Values;

    /// <summary>
    /// No domain: the tool answers every tenant, like the rest here. A tool
    /// that never names a bureau is not hidden by one — the fence is the route
    /// into the bureau, not the workload.
    /// </summary>
    public void Register(IAiTool tool) => Register(tool, domain: null);

    public void Register(IAiTool tool, AiToolDomain? domain)
    {
        // A second tool with the same name silently replaces the first; its domain entry below is
        // overwritten only when a domain is given.
        _tools[tool.Name] = tool;
        if (domain is null) return;

        _domainOf[tool.Name] = domain;
        // Domains are compared by name alone, so the first AiToolDomain registered under a name is
        // kept, and its Purpose is the one the catalogue shows.
        if (!_domains.Any(known => string.Equals(known.Name, domain.Name, StringComparison.OrdinalIgnoreCase)))
            _domains.Add(domain);
    }

    /// <summary>
    /// Registers tools that belong to no bureau, in the order they were given.
    /// </summary>
    public AiToolbox WithAll(IEnumerable<IAiTool> tools) => WithAll(domain: null, tools);

    /// <summary>
    /// Registers a module's tools as one bureau. Called once per module that
    /// declares any — a module with no tools declares no domain either, and
    /// names nothing.
    /// </summary>
    public AiToolbox WithAll(AiToolDomain? domain, IEnumerable<IAiTool> tools)
    {
        foreach (var tool in tools)
            Register(tool, domain);
        return this;
    }

    /// <summary>
    /// The tools this user may call: a tool the model can SEE for a permission
    /// it lacks invites another call that must be refused.
    /// </summary>
    public IReadOnlyList<IAiTool> Permitted => _tools.Values
        .Where(tool => tool.RequiredPermission is null || _hasPermission(tool.RequiredPermission))
        .ToList();

    /// <summary>
    /// The bureaux this user can actually reach — ONLY those, in the order
    /// they were declared. A bureau whose every tool needs a permission this
    /// user lacks is not on the board at all: naming it to the model would
    /// invite it to open a door this user does not have, and then to conjure
    /// an answer from the tools the door contained.
    /// </summary>
    public IReadOnlyList<AiToolDomain> Domains
    {
        get
        {
            // Reachability is derived from Permitted, so a domain appears only while at least one
            // of its tools passes the permission check for this user.
            var reachable = Permitted
                .Select(tool => _domainOf.GetValueOrDefault(tool.Name)?.Name)
                .Where(name => name is not null)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Filtering _domains rather than the set keeps the order of declaration.
            return _domains.Where(domain => reachable.Contains(domain.Name)).ToList();
        }
    }

    /// <summary>The permitted tools of one bureau — what opening it hands over.</summary>
    public IReadOnlyList<IAiTool> ToolsOf(string domainName)
        => Permitted
            .Where(tool => _domainOf.TryGetValue(tool.Name, out var domain)
                           && string.Equals(domain.Name, domainName, StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>
    /// The permitted tools that belong to no bureau — what any tenant has, in
    /// the room, from the first turn.
    /// </summary>
    public IReadOnlyList<IAiTool> Undomained => Permitted.Where(tool => !_domainOf.ContainsKey(tool.Name)).ToList();

    /// <summary>The bureau that owns a tool, or <c>null</c> when it belongs to none.</summary>
    public AiToolDomain? DomainOf(string toolName) => _domainOf.GetValueOrDefault(toolName);

    public async Task<AiToolResult> CallAsync(
        string name,
        IReadOnlyDictionary<string, string> arguments,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // An unknown name is refused as a result rather than thrown, so the model can read the
        // refusal and try again.
        if (!_tools.TryGetValue(name, out var tool))
            return AiToolResult.Denied("outil inconnu : " + name);

        // Checked again at call time: a tool that was not declared to the model may still be named
        // by it.
        if (tool.RequiredPermission is { } permission && !_hasPermission(permission))
            return AiToolResult.Denied("hors de votre périmètre");

        var result = await tool.ExecuteAsync(arguments, cancellationToken);

        // A refusal or a request for more precision is handed back as it is;
        // any other answer is capped at MaxRows rows and marked truncated.
        if (result.IsRefused || result.NeedsMorePrecision || result.Rows.Count <= MaxRows) return result;
        // The record copy keeps every other field of the tool's answer and replaces only the rows
        // and the truncation flag.
        return result with { Rows = result.Rows.Take(MaxRows).ToList(), Truncated = true };
    }
}
