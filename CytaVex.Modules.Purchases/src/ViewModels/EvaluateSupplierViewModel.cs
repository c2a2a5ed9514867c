/*
 * View model for a slide-in that records a supplier evaluation tied to one purchase order. The
 * three scores start at 3 and the comment starts empty. On confirm, ConfirmAsync builds a
 * SupplierEvaluationDto from the order's supplier and id, today's date and the current values,
 * then sends it to the evaluation service. The slide-in closes only when the save succeeds.
 * Otherwise the localized error is shown and HasError is refreshed by hand.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Slide-in : évaluation fournisseur (délai, qualité, prix) liée au bon de
/// commande.
/// </summary>
public class EvaluateSupplierViewModel : ViewModelBase
{
    private readonly ISupplierEvaluationService _evaluations;
    private readonly PurchaseOrderDto _order;

    /// <summary>
    /// If the order has no number, "BC" is shown after the supplier name.
    /// </summary>
    public string Title => _order.SupplierName + " · " + (_order.Number ?? "BC");

    /// <summary>
    /// The three scores have no range check here, so any int bound by the view is sent as is.
    /// </summary>
    [Reactive] public int DelayScore { get; set; } = 3;
    [Reactive] public int QualityScore { get; set; } = 3;
    [Reactive] public int PriceScore { get; set; } = 3;
    [Reactive] public string Comment { get; set; } = string.Empty;
    [Reactive] public string Error { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public EvaluateSupplierViewModel(ISupplierEvaluationService evaluations, PurchaseOrderDto order)
    {
        _evaluations = evaluations;
        _order = order;

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() => { SlidingContentService.Instance.CloseSlidingContent<EvaluateSupplierViewModel>(null); });
    }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        try
        {
            // The date is DateTime.Today, which has no time part, not the order's date.
            await _evaluations.AddAsync(new SupplierEvaluationDto
            {
                SupplierId = _order.SupplierId,
                PurchaseOrderId = _order.Id,
                Date = DateTime.Today,
                DelayScore = DelayScore,
                QualityScore = QualityScore,
                PriceScore = PriceScore,
                Comment = Comment,
            });
            SlidingContentService.Instance.CloseSlidingContent<EvaluateSupplierViewModel>(this);
        }
        catch (Exception ex)
        {
            Error = LanguageLocalizer.Instance[ex.Message];
            // HasError is derived from Error without its own notification, so it must be raised
            // after Error changes.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
