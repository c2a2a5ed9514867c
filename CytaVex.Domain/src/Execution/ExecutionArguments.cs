using System;
using System.Collections.Generic;

namespace CytaVex.Execution;

/// <summary>
/// The values a caller gives an export or an action, as text by argument name
/// (see <see cref="ExecutionArgument"/> for their definitions).
/// </summary>
public sealed class ExecutionArguments
{
    private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

    public static ExecutionArguments Of(params (string Name, string Value)[] values)
    {
        var arguments = new ExecutionArguments();
        foreach (var (name, value) in values)
            arguments._values[name] = value;
        return arguments;
    }

    /// <summary>
    /// The id of the record argument <paramref name="name"/>, null when missing or not an id.
    /// </summary>
    public Guid? Record(string name) =>
        _values.TryGetValue(name, out var value) && Guid.TryParse(value, out var id) ? id : null;
}
