namespace CytaVex.Financing;

/// <summary>Outcome of one reminder sweep.</summary>
public sealed class CreditReminderRunDto
{
    /// <summary>
    /// Counts for one GenerateAsync call. Created counts tasks logged through the interaction
    /// service; Updated counts open tasks whose notes were rewritten; Closed counts tasks completed
    /// because their file had nothing pending or was no longer open.
    /// </summary>
    public int Created { get; set; }
    public int Updated { get; set; }
    public int Closed { get; set; }
}
