namespace CytaVex.Print.Documents;

/// <summary>
/// Signed work-acceptance minute ("PV de reception"): kind (Provisional /
/// Definitive), the three French warranty end dates (parfait achèvement,
/// bon fonctionnement, décennale) and the scope. Every date is a display
/// string exactly as entered; empty means unset.
/// </summary>
public sealed class ReceptionAct
{
    public required string Number { get; init; }

    /// <summary>
    /// Kept alongside the raw kind name below; both describe the same kind, so set them
    /// consistently.
    /// </summary>
    public bool IsProvisional { get; init; }

    /// <summary>Raw reception act kind name (Provisional / Definitive).</summary>
    public string KindKey { get; init; } = string.Empty;

    public string Date { get; init; } = string.Empty;

    /// <summary>
    /// The three warranty end dates are nullable but default to empty text; per the class summary,
    /// empty means unset, so check for both.
    /// </summary>
    public string? ParfaitAchevementUntil { get; init; } = string.Empty;

    public string? BonFonctionnementUntil { get; init; } = string.Empty;

    public string? DecennaleUntil { get; init; } = string.Empty;

    public string? Scope { get; init; }

    /// <summary>Rectifying sub-flag.</summary>
    public bool IsRectifying { get; init; }

    /// <summary>Approval reason recorded at reception.</summary>
    public string? ApprovalReason { get; init; }
}
