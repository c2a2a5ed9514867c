namespace CytaVex.Print.Documents;

/// <summary>
/// Reservation certificate (contrat préliminaire): pure document data.
/// </summary>
public sealed class ReservationCertificate
{
    public required string ClientName { get; init; }
    public required string UnitName { get; init; }
    public required string ProjectName { get; init; }

    /// <summary>Raw enum name for the unit kind.</summary>
    public string UnitKindKey { get; init; } = string.Empty;

    /// <summary>Display strings from here on.</summary>
    public string Price { get; init; } = string.Empty;

    public string DepositRequired { get; init; } = string.Empty;
    public string DepositPaid { get; init; } = string.Empty;
    /// <summary>
    /// Nullable but defaults to empty text, so both null and empty mean no option date.
    /// </summary>
    public string? OptionUntil { get; init; } = string.Empty;
    /// <summary>
    /// Raw status name, not display text, like the unit kind key.
    /// </summary>
    public string StatusKey { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;
}
