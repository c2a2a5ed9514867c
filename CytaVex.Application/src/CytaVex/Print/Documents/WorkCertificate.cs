namespace CytaVex.Print.Documents;

/// <summary>
/// L'attestation de travail — document demandé par l'employé qui quitte une
/// agence, ou qui veut prouver son ancienneté ailleurs.
/// </summary>
public sealed class WorkCertificate
{
    public string EmployeeName { get; init; }
    public string Number { get; init; }
    public string HiredOn { get; init; } = string.Empty;
    public string ContractKindKey { get; init; } = string.Empty;
    public string Position { get; init; }

    /// <summary>Années et mois d'ancienneté au jour d'impression.</summary>
    public int SeniorityYears { get; init; }
    public int SeniorityMonths { get; init; }
    /// <summary>
    /// Key choosing the wording that fits the years and months, such as with or without months.
    /// </summary>
    public string SeniorityKey { get; init; } = string.Empty;

    /// <summary>La date de sortie, lorsque l'attestation est délivrée à un départ.</summary>
    public string? ExitedOn { get; init; }

    public string IssuedOn { get; init; } = string.Empty;
}
