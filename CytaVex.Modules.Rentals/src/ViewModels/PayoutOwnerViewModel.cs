/*
 * A payout form for one owner, prefilled with the full amount due. Save sends the amount and
 * method to the account service, then closes the sliding panel passing this model, which the list
 * reads as success. Cancel closes it with null.
 */
using System.Reactive;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Le versement d'un compte-propriétaire : un montant, et le mode par
/// lequel il part. Verser plus que ce qui est dû est refusé.
/// </summary>
public class PayoutOwnerViewModel : ViewModelBase
{
    private readonly IOwnerAccountService _accounts;
    private readonly OwnerBalanceDto _owner;

    public PayoutOwnerViewModel(IOwnerAccountService accounts, OwnerBalanceDto owner)
    {
        _accounts = accounts;
        _owner = owner;

        // Starts at the full balance, so the default is paying everything owed.
        Amount = owner.Due;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<PayoutOwnerViewModel>(null));

        // `CanSave` is computed, so it is raised on each `Amount` change.
        this.WhenAnyValue(model => model.Amount).Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
    }

    public string OwnerName => _owner.OwnerName;
    public string DueText => Money.Exact(_owner.Due);

    [Reactive] public decimal Amount { get; set; }

    public IEnumerable<CashierType> Methods { get; } = Enum.GetValues<CashierType>();
    /// <summary>
    /// Starts at the enum's default value until the user picks another method.
    /// </summary>
    [Reactive] public CashierType Method { get; set; }

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    /// <summary>
    /// With 500 due, 500 is accepted, while 500.01 and 0 are refused.
    /// </summary>
    public bool CanSave => Amount > 0 && Amount <= _owner.Due;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    private async Task SaveAsync()
    {
        // The command has no can-execute condition, so the rule is checked again here.
        if (!CanSave)
        {
            return;
        }

        Error = string.Empty;

        try
        {
            await _accounts.PayoutAsync(_owner.OwnerId, Amount, Method);
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception exception)
        {
            // On failure the panel stays open and shows the localized message.
            Error = LanguageLocalizer.Instance[exception.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
