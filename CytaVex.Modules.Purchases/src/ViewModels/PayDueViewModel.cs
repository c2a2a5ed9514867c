using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Controls;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Dialogue d'encaissement / paiement anticipé d'un bon de commande : date,
/// montant, mode et référence. Le bon se suspend si le reliquat est réglé.
/// </summary>
public class PayDueViewModel : LazyLoadedViewModelBase
{
    private readonly ISupplierDueAppService _dues;
    private readonly SupplierDueRowDto _due;

    public PayDueViewModel(ISupplierDueAppService dues, SupplierDueRowDto due)
    {
        _dues = dues;
        _due = due;

        // Defaults to the full remaining balance, so settling the whole due needs no typing;
        // partial payments overwrite it.
        PayAmount = due.Remaining;
        // Field initializers run before the constructor body, so PayMethods is already filled and
        // index 0 (cash) is the default method.
        PayMethod = PayMethods[0];

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CancelPaymentCommand = ReactiveCommand.CreateFromTask<DuePaymentRow>(CancelPaymentAsync);
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<PayDueViewModel>());

        BeginLoading();
    }

    /// <summary>Encaissement possible seulement s'il reste un reliquat.</summary>
    public bool CanPay => _due.Remaining > 0;

    /// <summary>
    /// Le versement modifie le bon (reliquat, statut, possible mise en
    /// suspens) : il suit donc le droit de modifier un bon de commande, et
    /// non un simple droit de consultation.
    /// </summary>
    public bool CanConfirm =>
        CanPay && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public string Title =>
        LanguageLocalizer.Instance[CanPay ? "DuePayTitle" : "DuePaymentsTitle"];

    [Reactive] public List<DuePaymentRow> Payments { get; set; } = new();
    public bool HasPayments => Payments.Count > 0;

    protected override async Task OnLoadAsync()
    {
        try
        {
            var payments = await _dues.GetPaymentsAsync(_due.Id);
            // Newest payment first.
            Payments = payments
                .OrderByDescending(payment => payment.Date)
                .Select(payment => new DuePaymentRow(payment))
                .ToList();
        }
        catch (Exception)
        {
            // A failed load shows an empty history instead of an error, so the payment form stays
            // usable.
            Payments = new();
        }
        // HasPayments is computed from Payments and raises no notification of its own, so it is
        // refreshed by hand after every load.
        this.RaisePropertyChanged(nameof(HasPayments));
    }

    public string DueLabel => _due.Label;

    /// <summary>
    /// Vrai quand l'encaissement a suspendu le bon : le formulaire laisse
    /// alors la place aux deux modes de reprise de la zone de reliquat.
    /// </summary>
    public bool WasSuspended { get; private set; }

    [Reactive] public decimal PayAmount { get; set; }
    [Reactive] public DateTime? PayDate { get; set; } = DateTime.Now.Date;

    public List<PayMethodOption> PayMethods { get; } = new()
    {
        new(CashierType.Cash, LanguageLocalizer.Instance["PayCash"]),
        new(CashierType.Cheque, LanguageLocalizer.Instance["PayCheque"]),
        new(CashierType.Transfer, LanguageLocalizer.Instance["PayTransfer"])
    };

    [Reactive] public PayMethodOption PayMethod { get; set; }
    [Reactive] public string PayReference { get; set; } = string.Empty;

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<DuePaymentRow, Unit> CancelPaymentCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Annule un versement (erreur de saisie ou retour d'un chèque impayé) :
    /// il disparaît du reliquat, sera repris par une clôture et le bon peut
    /// quitter le statut « Payé ». Le versement n'est pas effacé (trace).
    /// </summary>
    private async Task CancelPaymentAsync(DuePaymentRow? row)
    {
        // A null binding parameter or a row that cannot be cancelled is ignored without any
        // message.
        if (row == null || !row.CanCancel)
        {
            return;
        }
        Error = string.Empty;
        var confirmed = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["DuePaymentCancelConfirmFormat"], row.AmountText, row.DateText),
            async () =>
            {
                try
                {
                    await _dues.CancelPaymentAsync(row.PaymentId);
                }
                catch (Exception exception)
                {
                    Error = exception.Message;
                    this.RaisePropertyChanged(nameof(HasError));
                    // Rethrown after showing the message so the failure also leaves the callback
                    // passed to ConfirmedDeletion.
                    throw;
                }
            },
            ConfirmationNature.Delete,
            title: LanguageLocalizer.Instance["DuePaymentCancel"]);
        // The dialog closes only after a confirmed cancellation; the history list is not reloaded
        // here.
        if (confirmed)
        {
            SlidingContentService.Instance.CloseSlidingContent<PayDueViewModel>(this);
        }
    }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        try
        {
            var result = await _dues.PayAsync(new PayDueDto
            {
                DueId = _due.Id,
                Amount = PayAmount,
                Date = PayDate ?? DateTime.Now.Date,
                Method = PayMethod?.Value ?? CashierType.Cash,
                Reference = string.IsNullOrWhiteSpace(PayReference) ? null : PayReference.Trim()
            });
            // Set before the close so code reading it after the dialog closes sees the outcome; it
            // raises no change notification.
            WasSuspended = !result.Executed;
            // Fermé aussi quand seul le bon suspendu est imputé : le constat
            // a été enregistré, la suite est un choix sur fond du tiroir.
            SlidingContentService.Instance.CloseSlidingContent<PayDueViewModel>(this);
        }
        catch (Exception exception)
        {
            Error = exception.Message;
            // HasError is computed from Error, so it needs its own notification; the dialog stays
            // open with the message.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
