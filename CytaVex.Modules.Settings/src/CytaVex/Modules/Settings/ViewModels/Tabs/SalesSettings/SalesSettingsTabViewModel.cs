/*
 * Backs the sales settings tab, which has three separately saved sections: the reservation policy,
 * a discount cap per role and a commission rate per user. Loading reads the policy, then all roles
 * with their caps, then all users with their rates. Each table row keeps the loaded values beside
 * the editable ones, so a save sends only rows whose values differ. The cap and rate saves call
 * InitializeAsync once their loops finish, while the policy save copies back the values the
 * service returns.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Domain;
using CytaVex.Sales;
using CytaVex.Projects;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using CytaVex.Crm;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.SalesSettings;

/// <summary>
/// Une ligne du tableau « plafond de remise par rôle » — un rôle
/// applicatif et son plafond de remise en % éditable.
/// </summary>
public class DiscountCapRowViewModel : ReactiveObject
{
    public required long RoleId { get; init; }
    public required string RoleName { get; init; }

    /// <summary>Plafond d'origine (NULL = aucun plafond).</summary>
    public decimal? OriginalCap { get; init; }

    [Reactive] public decimal? Cap { get; set; }

    /// <summary>
    /// The comparison uses lifted nullable equality, so a row that had no cap and is still empty
    /// counts as unchanged, while clearing an existing cap to null counts as a change.
    /// </summary>
    public bool IsDirty => Cap != OriginalCap;
}

/// <summary>
/// Une ligne du tableau « barème de commission » — un vendeur et son
/// taux / montant fixe (<c>PropertyKind = NULL</c>, barème applicable à
/// tous les biens).
/// </summary>
public class CommissionRateRowViewModel : ReactiveObject
{
    public required long SellerUserId { get; init; }
    public required string SellerName { get; init; }

    public decimal? OriginalPercent { get; init; }
    public decimal? OriginalFixedAmount { get; init; }

    [Reactive] public decimal? Percent { get; set; }
    [Reactive] public decimal? FixedAmount { get; set; }

    /// <summary>
    /// A row counts as changed when either field differs from what was loaded, including a move
    /// between null and a value.
    /// </summary>
    public bool IsDirty => Percent != OriginalPercent || FixedAmount != OriginalFixedAmount;
}

/// <summary>
/// Onglet « Ventes » des réglages : politique de réservation, plafond de
/// remise autorisé par rôle applicatif et barème de commission par
/// vendeur.
/// </summary>
public class SalesSettingsTabViewModel : LazyLoadedViewModelBase
{
    private readonly IPriceListAppService _priceLists;
    private readonly IRoleAppService _roles;
    private readonly ICommissionAppService _commissions;
    private readonly IUserAppService _users;
    private readonly IReservationOptionService _reservations;

    public SalesSettingsTabViewModel(IPriceListAppService priceLists, IRoleAppService roles,
        ICommissionAppService commissions, IUserAppService users,
        IReservationOptionService reservations)
    {
        _priceLists = priceLists;
        _roles = roles;
        _commissions = commissions;
        _users = users;
        _reservations = reservations;
        // Each command wraps its own async method, so the three sections are saved independently
        // and a failure in one does not touch the others.
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        SaveCommissionRatesCommand = ReactiveCommand.CreateFromTask(SaveCommissionRatesAsync);
        SaveReservationPolicyCommand = ReactiveCommand.CreateFromTask(SaveReservationPolicyAsync);
        BeginLoading();
    }

    /// <summary>Durée de la réserve-option, en jours.</summary>
    [Reactive] public decimal? OptionDays { get; set; }

    /// <summary>Acompte de réservation en % du prix.</summary>
    [Reactive] public decimal? DepositPercent { get; set; }

    /// <summary>Montant fixe d'acompte.</summary>
    [Reactive] public decimal? DepositFixed { get; set; }

    [Reactive] public string ReservationMessage { get; set; } = string.Empty;
    public bool HasReservationMessage => !string.IsNullOrEmpty(ReservationMessage);
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveReservationPolicyCommand { get; }

    private async Task SaveReservationPolicyAsync()
    {
        try
        {
            // An empty OptionDays field is sent as 7, and the decimal-to-int cast truncates, so
            // 7.9 days becomes 7.
            var saved = await _reservations.SavePolicyAsync(new ReservationPolicyDto
            {
                OptionDays = (int)(OptionDays ?? 7m),
                DepositPercent = DepositPercent,
                DepositFixed = DepositFixed
            });
            // The fields take the values the service returns, so the form shows what was stored
            // rather than what was typed.
            OptionDays = saved.OptionDays;
            DepositPercent = saved.DepositPercent;
            DepositFixed = saved.DepositFixed;
            ReservationMessage = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["ReservationPolicySaved"];
        }
        catch (CytaVex.Domain.AppException ex)
        {
            // Libellé résolu au moment d'afficher le message, pas au moment
            // de lever l'exception.
            ReservationMessage = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[ex.Message];
        }
        catch (System.Exception ex)
        {
            AppLog.Error(ex, "Enregistrement de la politique de réservation");
            ReservationMessage = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["UnexpectedError"];
        }
        finally
        {
            // HasReservationMessage is computed and not reactive, so its change is raised by hand;
            // running it in finally covers success and both error paths.
            this.RaisePropertyChanged(nameof(HasReservationMessage));
        }
    }

    /// <summary>
    /// OnLoadAsync replaces the whole collection, and the Reactive setter notifies bindings of the
    /// new instance.
    /// </summary>
    [Reactive] public ObservableCollection<DiscountCapRowViewModel> Rows { get; set; } = new();
    [Reactive] public ObservableCollection<CommissionRateRowViewModel> CommissionRows { get; set; } = new();
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommissionRatesCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var policy = await _reservations.GetPolicyAsync();
        OptionDays = policy.OptionDays;
        DepositPercent = policy.DepositPercent;
        DepositFixed = policy.DepositFixed;

        var roles = await _roles.GetAllRolesWithBasicDetails();
        var caps = await _priceLists.GetDiscountCapsAsync();

        // Each role gets one row. A role with no matching cap starts with both values null, and if
        // caps holds several entries for the same RoleId, only the first is used.
        Rows = new ObservableCollection<DiscountCapRowViewModel>(roles.Select(role =>
        {
            var cap = caps.FirstOrDefault(c => c.RoleId == role.Id);
            return new DiscountCapRowViewModel
            {
                RoleId = role.Id,
                RoleName = role.Name,
                OriginalCap = cap?.MaxDiscountPercent,
                Cap = cap?.MaxDiscountPercent
            };
        }));
        await LoadCommissionRatesAsync();
    }

    /// <summary>
    /// Charge un barème de commission par vendeur (PropertyKind = NULL :
    /// barème applicable à tous les biens).
    /// </summary>
    private async Task LoadCommissionRatesAsync()
    {
        var users = await _users.GetAllUsers();
        var rates = await _commissions.GetRatesAsync();

        CommissionRows = new ObservableCollection<CommissionRateRowViewModel>(users.Select(user =>
        {
            // Only rates with a null PropertyKind are considered, and the first match per user
            // wins, so rates for a particular property kind never appear in this table.
            var rate = rates.FirstOrDefault(r => r.SellerUserId == user.Id && r.PropertyKind == null);
            return new CommissionRateRowViewModel
            {
                SellerUserId = user.Id,
                SellerName = user.FullName,
                OriginalPercent = rate?.Percent,
                OriginalFixedAmount = rate?.FixedAmount,
                Percent = rate?.Percent,
                FixedAmount = rate?.FixedAmount
            };
        }));
    }

    private async Task SaveCommissionRatesAsync()
    {
        try
        {
            foreach (var row in CommissionRows)
            {
                if (!row.IsDirty) continue;
                // A changed row whose percent and fixed amount are both empty is skipped, so
                // clearing a rate is not sent.
                if (row.Percent is null && row.FixedAmount is null) continue;
                // A missing percent is sent as 0, so a row with a fixed amount of 500 and no
                // percent is saved as 0% plus 500.
                await _commissions.SaveRateAsync(row.SellerUserId, row.Percent ?? 0m, row.FixedAmount, null);
            }
            // This runs only when every save succeeded. If one call throws, the earlier rows stay
            // saved and the alert is shown without this call.
            await InitializeAsync();
        }
        catch (CytaVex.Domain.AppException ex)
        {
            await ViewModelBase.ShowAlertAsync(ex.Message);
        }
        catch (System.Exception ex)
        {
            AppLog.Error(ex, "Enregistrement des barèmes de commission");
            await ViewModelBase.ShowAlertAsync(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["UnexpectedError"]);
        }
    }

    private async Task SaveAsync()
    {
        try
        {
            foreach (var row in Rows)
            {
                if (!row.IsDirty) continue;
                // Only rows that still hold a value are saved, so a cap cleared to null is dirty
                // but never sent.
                if (row.Cap is decimal cap)
                    await _priceLists.SaveDiscountCapAsync(row.RoleId, cap);
            }
            await InitializeAsync();
        }
        catch (CytaVex.Domain.AppException ex)
        {
            await ViewModelBase.ShowAlertAsync(ex.Message);
        }
        catch (System.Exception ex)
        {
            AppLog.Error(ex, "Enregistrement des plafonds de remise");
            // Unexpected errors are logged with context and the user sees only the generic
            // localized message.
            await ViewModelBase.ShowAlertAsync(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["UnexpectedError"]);
        }
    }
}
