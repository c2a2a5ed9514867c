namespace CytaVex.Modularity;

/// <summary>
/// What a Module's own tools are allowed to reach for.
///
/// Every tool the assistant may run is written against some screen, and one entity can
/// be seen from more than one place. The domain names the entity kinds the Module's
/// screens actually display, so every tool in the Module agrees on which screen shows
/// an entity without having to be told twice.
/// </summary>
public sealed record AiToolDomain(
    string Name,
    string Purpose,
    IReadOnlyList<string>? Screens = null,
    IReadOnlyList<string>? Questions = null)
{
    /// <summary>Whether `entityKind` names one the Module's own screens display.</summary>
    public bool Covers(string entityKind) =>
        Screens is not null && Screens.Any(kind => string.Equals(kind, entityKind, StringComparison.OrdinalIgnoreCase));
}
