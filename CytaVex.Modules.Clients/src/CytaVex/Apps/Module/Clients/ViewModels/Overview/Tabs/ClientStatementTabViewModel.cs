using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
/// One schedule line behind a property's outstanding figure.
/// </summary>
public sealed class StatementLineRow
{
    private readonly StatementLineDto _dto;

    public StatementLineRow(StatementLineDto dto)
    {
        _dto = dto;
    }

    /// <summary>
    /// A line without a date shows a dash.
    /// </summary>
    public string DateText => _dto.Date?.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture) ?? "—";
    public string Label => _dto.Label;
    public string Reference => _dto.Reference;
    public bool HasReference => !string.IsNullOrEmpty(_dto.Reference);

    /// <summary>
    /// Zero amounts render as empty cells rather than as a formatted zero, so only the side that
    /// moved on the line shows a figure.
    /// </summary>
    public string DueText => _dto.Due == 0 ? string.Empty : Money.Exact(_dto.Due);
    public string PaidText => _dto.Paid == 0 ? string.Empty : Money.Exact(_dto.Paid);

    /// <summary>True when the line carries a charge; the column stays empty otherwise.</summary>
    public bool HasDue => _dto.Due != 0;

    /// <summary>True when the line carries a payment; the column stays empty otherwise.</summary>
    public bool HasPaid => _dto.Paid != 0;

    public bool IsOverdue => _dto.IsOverdue;
}

/// <summary>
/// One property in the statement — its kind and figures, and the lines behind them,
/// each dated, referenced and shown with the due and paid side by side.
/// </summary>
public sealed class StatementPropertyRow
{
    private readonly StatementPropertyDto _dto;

    public StatementPropertyRow(StatementPropertyDto dto)
    {
        _dto = dto;
        // Line rows are built once here and reused by AccentBrushKey and the view.
        Lines = _dto.Lines.Select(l => new StatementLineRow(l)).ToList();
    }

    public string Kind => _dto.Kind;
    public string Name => _dto.Name;

    public string TotalText => Money.Exact(_dto.TotalPrice);
    public string PaidText => Money.Exact(_dto.Paid);
    public string OutstandingText => Money.Exact(_dto.Outstanding);

    /// <summary>True when nothing is owed on the property.</summary>
    public bool IsSettled => _dto.Outstanding <= 0;

    /// <summary>Palette key of the property's status accent; red marks a passed
    /// deadline, amber an outstanding figure, green a settled one.</summary>
    public string AccentBrushKey => IsSettled
        ? "GreenBrush"
        : Lines.Any(l => l.IsOverdue) ? "RedBrush" : "GoldBrush";

    /// <summary>Soft translucent fill of the accent.</summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    /// <summary>Strong foreground of the accent, read on the soft fill.</summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    public List<StatementLineRow> Lines { get; }
}

/// <summary>
/// The statement tab — what the viewed client owes, property by property, each with
/// its outstanding total and the schedule it came from: when it fell due and when it
/// was paid. The summary figures are the ones it reports.
/// </summary>
public class ClientStatementTabViewModel : LazyLoadedViewModelBase
{
    // ── dependencies ──────────────────────────────────────────────────────
    private readonly IClientStatementService _statement;
    private readonly ClientOverviewViewModel _parentVm;

    // ── constructor ───────────────────────────────────────────────────────

    public ClientStatementTabViewModel(IClientStatementService statement, ClientOverviewViewModel parentVm)
    {
        _statement = statement;
        _parentVm = parentVm;

        // The PDF is produced by the statement service for the client id read when the command
        // runs, not at construction.
        OpenPdfCommand = ReactiveCommand.CreateFromTask(() => _statement.OpenAsync(_parentVm.Id));

        BeginLoading();
    }

    // ── lifecycle ────────────────────────────────────────────────────────

    protected override async Task OnLoadAsync()
    {
        try
        {
            // The summary totals come from the service's statement rather than being summed from
            // the rows here.
            var statement = await _statement.BuildAsync(_parentVm.Id);
            Properties = new ObservableCollection<StatementPropertyRow>(
                statement.Properties.Select(p => new StatementPropertyRow(p)));

            TotalPriceText = Money.Exact(statement.TotalPrice);
            TotalPaidText = Money.Exact(statement.TotalPaid);
            OutstandingText = Money.Exact(statement.Outstanding);
            // HasProperties reads Properties.Count and is not raised by the Properties setter, so
            // it is raised here.
            this.RaisePropertyChanged(nameof(HasProperties));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement du relevé de compte du client {ClientId}", _parentVm.Id);
        }
    }

    // ── display properties ───────────────────────────────────────────────
    [Reactive] public ObservableCollection<StatementPropertyRow> Properties { get; set; } = new();

    public bool HasProperties => Properties.Count > 0;
    /// <summary>
    /// The totals start as formatted zeros, so the summary reads zero until a load succeeds or when
    /// it fails.
    /// </summary>
    [Reactive] public string TotalPriceText { get; set; } = Money.Exact(0);
    [Reactive] public string TotalPaidText { get; set; } = Money.Exact(0);
    [Reactive] public string OutstandingText { get; set; } = Money.Exact(0);

    // ── commands ──────────────────────────────────────────────────────────
    public ReactiveCommand<Unit, Unit> OpenPdfCommand { get; }
}
