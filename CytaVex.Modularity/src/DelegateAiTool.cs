namespace CytaVex.Modularity;

/// <summary>
/// An <see cref="IAiTool"/> built from lambdas — the common case for a host-owned
/// tool, which (unlike a module tool) lives next to the screens it works against
/// and wants none of the module registration machinery.
///
/// It lives in CytaVex.Modularity so both the host and any module can use it without
/// pulling in each other.
/// </summary>
public sealed class DelegateAiTool : IAiTool
{
    private readonly Func<IReadOnlyDictionary<string, string>, CancellationToken, Task<AiToolResult>> _run;

    /// <summary>
    /// Every argument is stored exactly as passed. requiredPermission is declared non-nullable
    /// here, unlike IAiTool's string?, so callers are expected to name a permission rather than
    /// rely on null meaning always permitted.
    /// </summary>
    public DelegateAiTool(
        string name,
        string description,
        string runningLabel,
        string requiredPermission,
        Func<IReadOnlyDictionary<string, string>, CancellationToken, Task<AiToolResult>> run)
    {
        Name = name;
        Description = description;
        RunningLabel = runningLabel;
        RequiredPermission = requiredPermission;
        _run = run;
    }

    public string Name { get; }
    public string Description { get; }
    public string RunningLabel { get; }
    public string RequiredPermission { get; }
    /// <summary>
    /// The call goes straight to the supplied delegate, which owns argument validation and
    /// cancellation.
    /// </summary>
    public Task<AiToolResult> ExecuteAsync(
        IReadOnlyDictionary<string, string> arguments,
        CancellationToken cancellationToken = default) =>
        _run(arguments, cancellationToken);
}
