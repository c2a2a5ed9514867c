/*
 * Holds a supplier sheet for printing as ready-made text fields. Phone and Email are nullable,
 * Projects and IssuedOn start empty, and the other fields have no default.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// La fiche d'un fournisseur.
/// </summary>

public sealed class SupplierSheet
{
    public string CompanyName { get; init; }
    public string Address { get; init; }
    public string City { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }
    public string Tva { get; init; }
    public string ProjectName { get; init; }
    public string ProjectAddress { get; init; }
    public IReadOnlyList<string> Projects { get; init; } = Array.Empty<string>();
    public string IssuedOn { get; init; } = string.Empty;
}
