namespace CytaVex.Print.Documents;

/// <summary>
/// Contexte de la lettre officielle de réserves. Le destinataire est nommé comme
/// la page saisit l'entreprise de construction, libre — entreprise ou personne
/// physique.
/// </summary>
public sealed class ReserveRejectionLetter
{
    public string Number { get; init; } = string.Empty;

    public string Date { get; init; } = string.Empty;

    public string? PropertyLabel { get; init; }

    /// <summary>
    /// Free text: may name a company or a natural person, and may be null.
    /// </summary>
    public string? Recipient { get; init; }

    public string? RecipientAddress { get; init; }

    public string? Description { get; init; }

    public string? Location { get; init; }

    /// <summary>
    /// Formatted text that defaults to empty, unlike the optional fields around it which stay null.
    /// </summary>
    public string ReportedOn { get; init; } = string.Empty;

    public string? Reason { get; init; }
}
