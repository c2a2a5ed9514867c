/*
 * Lets the user move a lot's payment onto another lot chosen from a list. Loading fetches the
 * possible targets for the source apartment in the context. Confirming runs the transfer, turns
 * its result into a localized summary and sets IsDone, after which the same confirm command closes
 * the sliding panel. Validation messages and failures are shown through Message.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Others;

/// <summary>
/// Déplace le paiement d'un lot vers un autre lot.
/// </summary>
public class LotTransferViewModel : LazyLoadedViewModelBase
{
    private readonly ILotTransferService _transfers;
    private readonly LotTransferContext _context;

    public LotTransferViewModel(ILotTransferService transfers, LotTransferContext context)
    {
        _transfers = transfers;
        _context = context;
        // The localized format gets the source name as its single argument.
        Title = string.Format(LanguageLocalizer.Instance["TransferTitleFormat"], context.SourceName);

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() => { SlidingContentService.Instance.CloseSlidingContent<LotTransferViewModel>(); });

        BeginLoading();
    }

    public string Title { get; }

    [Reactive] public ObservableCollection<TransferTargetDto> Targets { get; set; } = new();
    [Reactive] public TransferTargetDto? SelectedTarget { get; set; }

    [Reactive] public string Message { get; set; } = string.Empty;
    /// <summary>
    /// HasMessage is computed and raises no change event of its own, so Report raises it by hand
    /// whenever Message changes.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    [Reactive] public string ResultText { get; set; } = string.Empty;
    public bool HasResult => !string.IsNullOrEmpty(ResultText);

    [Reactive] public bool IsDone { get; set; }

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var targets = await _transfers.GetTargetsAsync(_context.SourceApartmentId);
        // The collection is replaced rather than filled, so the Reactive setter tells the view
        // about the new list.
        Targets = new ObservableCollection<TransferTargetDto>(targets);
        Loaded();
    }

    private async Task ConfirmAsync()
    {
        // Once a transfer has succeeded, a second confirm closes the panel instead of transferring
        // again.
        if (IsDone)
        {
            SlidingContentService.Instance.CloseSlidingContent<LotTransferViewModel>(this);
            return;
        }

        // The selection is read once, so the target that is checked is the same one sent, even if
        // the selection changes during the await.
        var target = SelectedTarget;
        if (target == null)
        {
            Report("TransferNeedsTarget");
            return;
        }

        try
        {
            var result = await _transfers.TransferAsync(_context.SourceApartmentId, target.Id);

            // Overpayment is checked before remaining due. With Overpaid 0 and RemainingDue 500
            // the remaining format is used; with both at 0 the exact format is used, showing only
            // the moved amount.
            ResultText = result.Overpaid > 0
                ? string.Format(LanguageLocalizer.Instance["TransferOverpaidFormat"],
                    Money.Exact(result.PaidMoved), Money.Exact(result.Overpaid))
                : result.RemainingDue > 0
                    ? string.Format(LanguageLocalizer.Instance["TransferRemainingFormat"],
                        Money.Exact(result.PaidMoved), Money.Exact(result.RemainingDue))
                    : string.Format(LanguageLocalizer.Instance["TransferExactFormat"],
                        Money.Exact(result.PaidMoved));

            IsDone = true;
            // HasResult is computed, so its change is raised here after ResultText is set.
            this.RaisePropertyChanged(nameof(HasResult));
        }
        catch (Exception ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// The argument is used as a localization key, and the resolved text is shown.
    /// </summary>
    private void Report(string key)
    {
        Message = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
