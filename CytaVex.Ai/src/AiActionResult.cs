/*
 * Holds an AI action's outcome: text, shared string pairs and a success flag.
 */
namespace CytaVex.Ai;

public sealed record AiActionResult(
    string Text,
    IReadOnlyDictionary<string, string> Shared,
    bool Succeeded)
{
    /// <summary>
    /// Failure result that carries the reason as Text with an empty Shared map.
    /// </summary>
    public static AiActionResult Unavailable(string reason) =>
        new(reason, new Dictionary<string, string>(), false);
}
