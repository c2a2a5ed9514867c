using System.Collections.Generic;

namespace CytaVex.Ai;

/// <summary>
/// Key/value context of the screen currently open.
/// </summary>
/// <param name="Screen">The screen or menu name. Empty when unavailable.</param>
/// <param name="Fields">The information visible on that screen.</param>
public sealed record AiScreenContext(
    string Screen,
    IReadOnlyDictionary<string, string> Fields)
{
    /// <summary>
    /// The field identifier carrying the screen or menu name.
    /// </summary>
    public const string Field = "ecran";

    /// <summary>
    /// The context when there is nothing to report: no screen and no
    /// field.
    /// </summary>
    public static readonly AiScreenContext None =
        new(string.Empty, new Dictionary<string, string>());

    /// <summary>
    /// True when there is no screen name.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Screen);
}
