/*
 * Backs a sliding panel that moves one deal to another pipeline stage. The constructor builds
 * fixed stage and loss-reason option lists, preselects the deal's current stage and the first
 * reason, and wires the confirm and close commands. ConfirmAsync sends the chosen stage through
 * the deal service, adding a reason and note only for Lost. It then closes the panel on success or
 * shows the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public class MoveDealStageViewModel : ViewModelBase
{
    private readonly IDealAppService _deals;
    private readonly DealDto _deal;

    public MoveDealStageViewModel(IDealAppService deals, DealDto deal)
    {
        _deals = deals;
        _deal = deal;

        Stages = new DealStageOption[]
        {
            new(DealStage.Opened, "DealStageOpened"),
            new(DealStage.Qualified, "DealStageQualified"),
            new(DealStage.Viewing, "DealStageViewing"),
            new(DealStage.Offer, "DealStageOffer"),
            new(DealStage.Negotiating, "DealStageNegotiating"),
            new(DealStage.Won, "DealStageWon"),
            new(DealStage.Lost, "DealStageLost")
        };
        // Null when the deal's current stage matches no option, and ConfirmAsync then returns
        // without calling the service.
        SelectedStage = Stages.FirstOrDefault(s => s.Value == deal.Stage);

        LossReasons = new LossReasonOption[]
        {
            new(LossReason.Price, "LossPrice"),
            new(LossReason.Financing, "LossFinancing"),
            new(LossReason.Competitor, "LossCompetitor"),
            new(LossReason.Timing, "LossTiming"),
            new(LossReason.NoSuitableProperty, "LossNoSuitableProperty"),
            new(LossReason.Unreachable, "LossUnreachable"),
            new(LossReason.NotQualified, "LossNotQualified"),
            new(LossReason.Other, "LossOther")
        };
        // Preselects Price, the first option, so moving to Lost sends it unless another reason is
        // picked.
        SelectedLossReason = LossReasons[0];

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<MoveDealStageViewModel>(null));

        // ShowsLossFields is computed rather than stored, so each stage change must announce it
        // here for the loss fields to show or hide.
        this.WhenAnyValue(x => x.SelectedStage)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ShowsLossFields)));
    }

    public string DealTitle => _deal.Title;

    public IReadOnlyList<DealStageOption> Stages { get; }

    public IReadOnlyList<LossReasonOption> LossReasons { get; }

    [Reactive] public DealStageOption? SelectedStage { get; set; }

    [Reactive] public LossReasonOption? SelectedLossReason { get; set; }

    [Reactive] public string LossNote { get; set; } = string.Empty;

    /// <summary>True when the chosen stage is Lost, the only target stage that asks for a reason.</summary>
    public bool ShowsLossFields => SelectedStage?.Value == DealStage.Lost;

    [Reactive] public string Error { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        var stage = SelectedStage;
        if (stage is null)
        {
            return;
        }

        Error = string.Empty;
        try
        {
            // For any stage but Lost, the reason is default(LossReason) and the note is null. For
            // Lost, a whitespace-only note also becomes null and other notes are trimmed, so a
            // note of "  late  " is sent as "late".
            await _deals.SetStageAsync(
                _deal.Id,
                stage.Value,
                stage.Value == DealStage.Lost ? SelectedLossReason?.Value ?? default(LossReason) : default(LossReason),
                stage.Value == DealStage.Lost && !string.IsNullOrWhiteSpace(LossNote) ? LossNote.Trim() : null);
            // Reached only when the service call does not throw, so a failed move leaves the panel
            // open.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            // HasError is derived from Error, so it needs its own change notification for the view
            // to show the message.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
