/*
 * Holds one client sheet as init-only strings. Only the issue date defaults to empty; every other
 * field stays null when unset, so callers must handle missing values.
 */
namespace CytaVex.Print.Documents;

/// <summary>Fiche client / locataire — coordonnées, identification légale, date d'édition.</summary>
public sealed class ClientSheet
{
    public string IssuedOn { get; init; } = string.Empty;
    public string? FullName { get; init; }
    public string? Address { get; init; }
    public string? City { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }
    public string? Nif { get; init; }
    public string? Rc { get; init; }
    public string? BirthDate { get; init; }
    public string? BirthPlace { get; init; }
}
