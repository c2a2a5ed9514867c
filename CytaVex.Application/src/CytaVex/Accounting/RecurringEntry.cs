namespace CytaVex.Accounting;

/// <summary>
/// A recurring-entry row as the screen shows it — the template plus each of
/// its debit and credit lines, flattened so no nested rows cross the boundary
/// between the service and the view.
/// </summary>
public class RecurringEntryDto
{
    /// <summary>The template's own id — the row's key, and what every action addresses.</summary>
    public Guid Id { get; set; }

    /// <summary>What the list names the row.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>The account debited.</summary>
    public Guid DebitAccountId { get; set; }
    /// <summary>
    /// Display text for the debit account, shown next to its id so the view needs no lookup.
    /// </summary>
    public string DebitAccountLabel { get; set; } = string.Empty;

    /// <summary>The account credited.</summary>
    public Guid CreditAccountId { get; set; }
    /// <summary>
    /// Display text for the credit account, shown next to its id for the same reason.
    /// </summary>
    public string CreditAccountLabel { get; set; } = string.Empty;

    /// <summary>The figure, on both sides of the double entry.</summary>
    public decimal Amount { get; set; }

    /// <summary>Which day of the month it matures.</summary>
    public int DayOfMonth { get; set; } = 1;

    /// <summary>Whether a run books it.</summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>What one run of the maturities booked.</summary>
public class RecurringRunDto
{
    /// <summary>How many entries the run just booked.</summary>
    public int Generated { get; set; }

    /// <summary>How many were already on the books for this period, left untouched.</summary>
    public int AlreadyDone { get; set; }
}
