/*
 * Loads every cash movement from the cashier service, keeps only those of one project, sorts them
 * newest first and sums the In and Out amounts. The three text properties format those sums and
 * the balance. LoadData runs inside WhileLoadingAsync. The texts are computed from In and Out, so
 * it raises their change notifications itself after setting the sums.
 */
using System.Collections.ObjectModel;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Treasury;

/// <summary>
/// The cash movements booked on a programme, newest first, with what came in, what went out and
/// the balance.
/// </summary>
public class ProjectTreasuryTabViewModel : LazyLoadedViewModelBase
{
    private readonly ICashierAppService _cashierAppService;

    public ProjectTreasuryTabViewModel(ICashierAppService cashierAppService)
    {
        _cashierAppService = cashierAppService;
    }

    [Reactive] public ObservableCollection<GetCashierDto> Entries { get; set; } = [];
    [Reactive] public decimal In { get; set; }
    [Reactive] public decimal Out { get; set; }
    public string InText => Money.Exact(In);
    public string OutText => Money.Exact(Out);
    public string BalanceText => Money.Exact(In - Out);

    public Task LoadData(Guid projectId) => WhileLoadingAsync(async () =>
    {
        // Both period bounds are passed as null, and the project filter is applied here, after the
        // fetch.
        var entries = (await _cashierAppService.GetCashiersInPeriodAsync(null, null))
            .Where(entry => entry.ProjectId == projectId)
            .OrderByDescending(entry => entry.Date)
            .ToList();
        Entries = new ObservableCollection<GetCashierDto>(entries);
        // A movement with no amount counts as zero, and entries of any other transaction type
        // count in neither sum. Example: In entries of 100 and null and an Out entry of 30 give In
        // 100, Out 30 and a balance of 70.
        In = entries.Where(entry => entry.TransactionType == TransactionType.In).Sum(entry => entry.Amount ?? 0);
        Out = entries.Where(entry => entry.TransactionType == TransactionType.Out).Sum(entry => entry.Amount ?? 0);
        this.RaisePropertyChanged(nameof(InText));
        this.RaisePropertyChanged(nameof(OutText));
        this.RaisePropertyChanged(nameof(BalanceText));
    });
}
