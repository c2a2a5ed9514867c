/*
 * Wraps one phase budget row for display, formatting each amount with Money.Exact and showing "—"
 * when the budget or the gap has no value.
 */
namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Chantier;

public sealed class PhaseMoneyRow
{
    private readonly PhaseBudgetRowDto dto;

    public PhaseMoneyRow(PhaseBudgetRowDto dto) => this.dto = dto;

    public string PhaseName => this.dto.PhaseName;

    /// <summary>
    /// Only budget and gap are nullable here; committed, invoiced and paid are always formatted.
    /// </summary>
    public string BudgetText => this.dto.Budget is { } b ? Money.Exact(b) : "—";
    public string CommittedText => Money.Exact(this.dto.Committed);
    public string InvoicedText => Money.Exact(this.dto.Invoiced);
    public string PaidText => Money.Exact(this.dto.Paid);

    public bool IsOverrun => this.dto.IsOverrun;

    public string GapText => this.dto.Gap is { } g ? Money.Exact(g) : "—";
}
