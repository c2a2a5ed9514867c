namespace CytaVex.Modularity;

/// <summary>
/// A capability the desktop assistant may use when answering or acting for the user.
///
/// The AI is purely an orchestrator: it chooses a Tool, the Tool does the work through the
/// same layer/service a screen uses, and any change that leaves the machine is routed
/// through the confirmation harness rather than executed directly. Tools are
/// product-defined — the core assistant ships none.
///
/// Like menus and dashboard widgets, tools are contributed by a Module: the module that owns
/// a screen also owns (and ships) the tools that act on it.
/// </summary>
public interface IAiTool
{
    /// <summary>Stable identifier (e.g. "lookup_apartment"). Must be unique app-wide.</summary>
    string Name { get; }

    /// <summary>Plain-language description the language model uses to decide WHEN to call it.</summary>
    string Description { get; }

    /// <summary>
    /// Short, casual label shown as the italic status while the Tool runs
    /// ("search clients"). Lets the UI name the Tool being used without the model
    /// having to phrase every call.
    /// </summary>
    string RunningLabel => string.Empty;

    /// <summary>
    /// The Permission an admin can grant each Role (see <see cref="PermissionContribution"/>).
    ///
    /// Permission is the boundary, not what the model decides. Null means always permitted.
    /// </summary>
    string? RequiredPermission { get; }

    /// <summary>
    /// Runs the Tool. <paramref name="arguments"/> are the loosely-typed parameters the
    /// language model supplied; each Tool validates and extracts the ones it needs.
    /// </summary>
    Task<AiToolResult> ExecuteAsync(
        IReadOnlyDictionary<string, string> arguments,
        CancellationToken cancellationToken = default);
}
