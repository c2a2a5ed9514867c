namespace CytaVex.Print.Documents;

/// <summary>
/// The body of an intervention order — the written work order a reserve's appointment is fixed on.
/// </summary>
public sealed class InterventionOrder {

    /// <summary>The intervention's reference, as the heading shows it.</summary>
    public string Number { get; init; } = string.Empty;

    /// <summary>The person assigned to the intervention.</summary>
    public string? Assignee { get; init; }

    /// <summary>
    /// Shown beside the assignee; may be null.
    /// </summary>
    public string? AssigneePhone { get; init; }

    /// <summary>The unit and property the intervention concerns.</summary>
    public string? PropertyLabel { get; init; }

    /// <summary>The contact on site, and a second number for them — both may be absent.</summary>
    public string? OnSiteContact { get; init; }

    /// <summary>
    /// Phone number for the on-site contact; null when none is known.
    /// </summary>
    public string? OnSitePhone { get; init; }

    /// <summary>
    /// Second number for the on-site contact; may be null even when OnSitePhone is set.
    /// </summary>
    public string? OnSiteOtherPhone { get; init; }

    /// <summary>
    /// The appointment date, kept as text already formatted for printing and never null.
    /// </summary>
    public string PlannedDate { get; init; } = string.Empty;

    /// <summary>Where on the property the intervention takes place.</summary>
    public string? Location { get; init; }

    /// <summary>What is to be done.</summary>
    public string? Description { get; init; }

    /// <summary>
    /// True when the work falls outside warranty.
    /// </summary>
    public bool IsOutOfWarranty { get; init; }

    /// <summary>Reported — the date the reserve was opened, which is not the appointment.</summary>
    public string ReportedOn { get; init; } = string.Empty;

    /// <summary>
    /// Severity kept as a key string rather than display text; empty when not set.
    /// </summary>
    public string SeverityKey { get; init; } = string.Empty;

    /// <summary>
    /// History of plan changes as free text; null when there is none.
    /// </summary>
    public string? PlanHistory { get; init; }
}
