using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers;

/// <summary>
/// One supplier holding money on this project, seen as a chain: engagements to
/// invoices to paying — what was committed, what they invoiced, what was paid.
/// Amounts are rendered as text at full precision (150.10 €, not 150 €).
/// The supplier's dues are listed as <see cref="ProjectDueRow"/>s.
/// </summary>
public sealed class SupplierChainRow : ReactiveUI.ReactiveObject
{
    /// <summary>The supplier identifier.</summary>
    public Guid SupplierId { get; init; }
    /// <summary>The supplier's display name.</summary>
    public string SupplierName { get; init; } = string.Empty;
    /// <summary>The number of engagements this supplier holds.</summary>
    public int OrderCount { get; init; }
    /// <summary>The committed amount.</summary>
    public decimal Committed { get; init; }
    /// <summary>The invoiced amount.</summary>
    public decimal Invoiced { get; init; }
    /// <summary>The paid amount.</summary>
    public decimal Paid { get; init; }
    /// <summary>The remaining due amount.</summary>
    public decimal RemainingDue { get; init; }
    /// <summary>The displayed committed text.</summary>
    public string CommittedText { get => CytaVex.Apps.MVVM.Services.Data.Money.Exact(Committed); }
    /// <summary>The displayed invoiced text.</summary>
    public string InvoicedText { get => CytaVex.Apps.MVVM.Services.Data.Money.Exact(Invoiced); }
    /// <summary>The displayed paid text.</summary>
    public string PaidText { get => CytaVex.Apps.MVVM.Services.Data.Money.Exact(Paid); }
    /// <summary>The displayed remaining due text.</summary>
    public string RemainingDueText { get => CytaVex.Apps.MVVM.Services.Data.Money.Exact(RemainingDue); }
    /// <summary>Whether this supplier has any dues.</summary>
    public bool HasDues { get => Dues.Count > 0; }
    /// <summary>Whether this supplier has any overdue dues.</summary>
    public bool IsOverdue { get => Dues.Any(due => due.Dto.Aging == CytaVex.Purchases.DueAging.Overdue); }
    /// <summary>The displayed dues summary text.</summary>
    public string DuesSummaryText { get => string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["SupplierScheduleCount"], Dues.Count); }
    /// <summary>Gets or sets a value indicating whether is expanded.</summary>
    [ReactiveUI.Fody.Helpers.Reactive] public bool IsExpanded { get; set; }
    /// <summary>Every due of this supplier.</summary>
    public IReadOnlyList<ProjectDueRow> Dues { get; init; } = Array.Empty<ProjectDueRow>();
    /// <summary>Whether this supplier had any cash outlay.</summary>
    public bool HasCashSpent { get; init; }
    /// <summary>The displayed cash spent text.</summary>
    public string CashSpentText { get; init; } = CytaVex.Apps.MVVM.Services.Data.Money.Exact(0m);
    /// <summary>
    /// The committed engagements on this project (vendor side) — one row per project line,
    /// the trade being the engagement's category.
    /// </summary>
    public IReadOnlyList<CytaVex.Suppliers.SupplierProjects.Dtos.GetSupplierProjectDto> Attachments { get; init; } = Array.Empty<CytaVex.Suppliers.SupplierProjects.Dtos.GetSupplierProjectDto>();
    /// <summary>Whether any attachment exists.</summary>
    public bool HasAttachments { get => Attachments.Count > 0; }
    /// <summary>The distinct trade categories of the attachments.</summary>
    public string TradesText
    {
        // This value is computed on each read and raises no change notification. It follows
        // Attachments, which can only be set at initialization.
        get
        {
            // With no attachments the text is a dash rather than an empty string, matching what
            // PhasesText shows when it has no names.
            if (Attachments.Count == 0) return "—";
            // Attachments without a category are listed under the localized "Categoryless" label.
            // Distinct runs after that label is applied, so several uncategorized attachments show
            // it only once. Duplicates are compared by the displayed name, so two categories with
            // the same name collapse into one entry, and the first-seen order is kept.
            return string.Join(" · ", Attachments.Select(link => link.Category?.Name
                ?? CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["Categoryless"]).Distinct());
        }
    }
    /// <summary>The distinct engagement names.</summary>
    public string PhasesText
    {
        // Blank and whitespace names are dropped before Distinct, so an engagement without a name
        // never adds an empty slot between separators. DefaultIfEmpty supplies the dash when
        // nothing is left, so Aggregate never runs on an empty sequence, which would throw. Two
        // names "Frame" and "Roof" become "Frame · Roof".
        get => Attachments.Select(link => link.AllocationName).Where(name => !string.IsNullOrWhiteSpace(name)).Distinct()
                          .DefaultIfEmpty("—").Aggregate((a, b) => a + " · " + b);
    }

}
