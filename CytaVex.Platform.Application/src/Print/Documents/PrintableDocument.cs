using CytaVex.Execution;

namespace CytaVex.Print.Documents;

/// <summary>
/// A document a module can print from anywhere: its key, module, label, the permission it needs
/// and the arguments (such as the record) a caller gives it.
/// </summary>
public sealed record PrintableDocument(
    string Key,
    string Module,
    string LabelKey,
    string RequiredPermission,
    IReadOnlyList<ExecutionArgument> Arguments);
