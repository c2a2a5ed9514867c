using CytaVex.Print.Documents;

namespace CytaVex.Accounting;

/// <summary>Rendu de la déclaration G50 d'un mois.</summary>
public interface IG50DocumentService
{
    /// <summary>
    /// Opens the G50 declaration of the given month; month is taken as 1 to 12.
    /// </summary>
    Task OpenAsync(int year, int month);

    Task<DocumentResult> BuildAsync(G50DeclarationDto g50);
}
