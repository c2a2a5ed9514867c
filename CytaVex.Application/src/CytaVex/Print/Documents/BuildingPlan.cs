namespace CytaVex.Print.Documents;

/// <summary>
/// A building's plan, in the shape the page wants: the status legend in its order,
/// one <see cref="PlanRow"/> per apartment in the page's sort order. Every word the
/// page gives a cell — status, price — is already laid out, so this document and the
/// approximation the user prints from cannot tell different stories about one plan.
/// </summary>
public sealed class BuildingPlan
{
    public required string ProjectName { get; init; }

    public string EditedOn { get; init; } = string.Empty;

    /// <summary>
    /// Total is set on its own and is never summed from Available, Booked and Sold, so any other
    /// status counts in it and nowhere else.
    /// </summary>
    public int Total { get; init; }

    public int Available { get; init; }

    public int Booked { get; init; }

    public int Sold { get; init; }

    /// <summary>The blocs' own letters and order, as the page's legend stands.</summary>
    public IReadOnlyList<PlanBloc> Blocs { get; init; } = [];

    /// <summary>
    /// Rows keep the order they arrive in; the document never sorts them again.
    /// </summary>
    public IReadOnlyList<PlanRow> Rows { get; init; } = [];
}
