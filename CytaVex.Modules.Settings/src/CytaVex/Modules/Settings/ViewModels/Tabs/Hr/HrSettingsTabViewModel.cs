/*
 * Backs the human-resources settings tab, which edits three independent sets of data through their
 * services: leave types, the expense policy (receipt threshold and monthly ceiling), and the
 * public holidays of one displayed year. Loading fetches leave types, then the holidays of the
 * current year, then the policy. Each save, add or delete goes through its service, reloads only
 * its own section and reports a localized message. AppException messages are shown as localization
 * keys, while any other exception is logged and shown as UnexpectedError.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Domain;
using CytaVex.Hr;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Hr;

/// <summary>
/// Onglet Paramètres → Ressources humaines : premier consommateur des services
/// <see cref="ILeaveService"/>, <see cref="IExpenseService"/> et
/// <see cref="IPublicHolidayService"/> côté IHM. Trois sections : types de congé (ouverts,
/// éditables : libellé, weekend décompté, actif/inactif, ajout), politique de frais (seuil de
/// justificatif et plafond mensuel) et jours fériés (CRUD par année) — la référence des feuilles
/// de temps.
/// </summary>
public class HrSettingsTabViewModel : LazyLoadedViewModelBase
{
    private readonly ILeaveService _leaves;
    private readonly IExpenseService _expenses;
    private readonly IPublicHolidayService _holidays;

    public HrSettingsTabViewModel(ILeaveService leaves, IExpenseService expenses, IPublicHolidayService holidays)
    {
        _leaves = leaves;
        _expenses = expenses;
        _holidays = holidays;
        SaveTypesCommand = ReactiveCommand.CreateFromTask(SaveTypesAsync);
        AddTypeCommand = ReactiveCommand.CreateFromTask(AddTypeAsync);
        SavePolicyCommand = ReactiveCommand.CreateFromTask(SavePolicyAsync);
        AddHolidayCommand = ReactiveCommand.CreateFromTask(AddHolidayAsync);
        DeleteHolidayCommand = ReactiveCommand.CreateFromTask<PublicHolidayRowViewModel>(DeleteHolidayAsync);
        PreviousYearCommand = ReactiveCommand.CreateFromTask(() => MoveYearAsync(-1));
        NextYearCommand = ReactiveCommand.CreateFromTask(() => MoveYearAsync(1));
        // Chargement immédiat.
        BeginLoading();
    }

    // ===== Types de congé =====

    [Reactive] public ObservableCollection<LeaveTypeRowViewModel> Types { get; set; } = [];
    [Reactive] public string NewTypeName { get; set; } = string.Empty;
    /// <summary>
    /// New types default to counting against the balance, and AddTypeAsync restores this default
    /// after a successful add.
    /// </summary>
    [Reactive] public bool NewTypeCounts { get; set; } = true;

    // ===== Politique de frais =====

    [Reactive] public decimal? JustificationThreshold { get; set; }
    [Reactive] public decimal? MonthlyCeiling { get; set; }

    // ===== Jours fériés =====

    [Reactive] public int Year { get; set; } = DateTime.Today.Year;
    /// <summary>
    /// Derived from Year, so MoveYearAsync raises it by hand.
    /// </summary>
    public string YearText => Year.ToString();
    [Reactive] public ObservableCollection<PublicHolidayRowViewModel> Holidays { get; set; } = [];
    /// <summary>
    /// Derived from the collection's count; ReloadHolidaysAsync raises it after replacing Holidays.
    /// </summary>
    public bool HasHolidays => Holidays.Count > 0;
    [Reactive] public DateTime? NewHolidayDate { get; set; } = DateTime.Today;
    [Reactive] public string NewHolidayName { get; set; } = string.Empty;
    [Reactive] public bool NewHolidayIsMovable { get; set; }

    // ===== Commun =====

    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> SaveTypesCommand { get; }
    public ReactiveCommand<Unit, Unit> AddTypeCommand { get; }
    public ReactiveCommand<Unit, Unit> SavePolicyCommand { get; }
    public ReactiveCommand<Unit, Unit> AddHolidayCommand { get; }
    public ReactiveCommand<PublicHolidayRowViewModel, Unit> DeleteHolidayCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousYearCommand { get; }
    public ReactiveCommand<Unit, Unit> NextYearCommand { get; }

    /// <summary>
    /// Sections load one after another, and the policy values are copied into the two editable
    /// fields. Year still holds the current year here, so the holidays shown are this year's.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        await ReloadTypesAsync();
        await ReloadHolidaysAsync();
        var policy = await _expenses.GetPolicyAsync();
        JustificationThreshold = policy.JustificationThreshold;
        MonthlyCeiling = policy.MonthlyCeiling;
        Loaded();
    }

    // ===== Types de congé =====

    private async Task ReloadTypesAsync()
    {
        // Toutes les lignes (actives et inactives) : la gestion doit aussi réactiver les types
        // retirés — le sélecteur de demande, lui, ne lit que les actifs.
        var rows = await _leaves.GetTypesAsync(true);
        // Each row keeps the server values in its Original properties beside the editable copies,
        // so rebuilding the collection after a save gives fresh rows that hold only server values.
        Types = [.. rows.Select(type => new LeaveTypeRowViewModel
        {
            Id = type.Id,
            OriginalName = type.Name,
            OriginalCounts = type.CountsAgainstBalance,
            OriginalActive = type.IsActive,
            Name = type.Name,
            CountsAgainstBalance = type.CountsAgainstBalance,
            IsActive = type.IsActive
        })];
    }

    private async Task SaveTypesAsync()
    {
        try
        {
            // On ne renvoie que les lignes modifiées.
            foreach (var row in Types)
            {
                // Only rows whose IsDirty is true are sent, one at a time. If a save throws, rows
                // already sent stay saved and the list is not reloaded, so the edits remain on
                // screen.
                if (row.IsDirty)
                {
                    await _leaves.SaveTypeAsync(row.Id, row.Name, row.CountsAgainstBalance, row.IsActive);
                }
            }
            await ReloadTypesAsync();
            Report("HrSettingsSaved");
        }
        catch (AppException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Enregistrement des types de congés");
            Report("UnexpectedError");
        }
    }

    /// <summary>
    /// AppException messages are reported as they are; any other exception is logged and reported
    /// as unexpected, like the other save handlers.
    /// </summary>
    private async Task AddTypeAsync()
    {
        try
        {
            // A new type is sent with Guid.Empty as its id and starts active. The input fields are
            // reset only once the service call succeeds.
            await _leaves.SaveTypeAsync(Guid.Empty, NewTypeName, NewTypeCounts, true);
            NewTypeName = string.Empty;
            NewTypeCounts = true;
            await ReloadTypesAsync();
            Report("HrSettingsSaved");
        }
        catch (AppException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ajout d'un type de congé");
            Report("UnexpectedError");
        }
    }

    // ===== Politique de frais =====

    private async Task SavePolicyAsync()
    {
        try
        {
            // An empty threshold is sent as 0, while the ceiling may stay null. Both fields are
            // then overwritten with the policy the service returns, so the form shows what was
            // stored.
            var policy = await _expenses.SavePolicyAsync(JustificationThreshold ?? 0m, MonthlyCeiling);
            JustificationThreshold = policy.JustificationThreshold;
            MonthlyCeiling = policy.MonthlyCeiling;
            Report("HrSettingsSaved");
        }
        catch (AppException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Enregistrement de la politique de frais");
            Report("UnexpectedError");
        }
    }

    // ===== Jours fériés =====

    private async Task ReloadHolidaysAsync()
    {
        // Fetches only the holidays of the displayed Year and replaces the collection outright,
        // which is why HasHolidays must be raised afterwards.
        var rows = await _holidays.GetAsync(Year);
        Holidays = [.. rows.Select(holiday => new PublicHolidayRowViewModel
        {
            Id = holiday.Id,
            Date = holiday.Date,
            Name = holiday.Name,
            IsMovable = holiday.IsMovable
        })];
        this.RaisePropertyChanged(nameof(HasHolidays));
    }

    /// <summary>
    /// Passe à l'année précédente ou suivante et recharge ses jours fériés.
    /// </summary>
    private async Task MoveYearAsync(int delta)
    {
        // For example, moving from year N with delta 1 sets Year to N+1 and the date field to 1
        // January of N+1, so a new holiday defaults into the year being shown.
        Year += delta;
        this.RaisePropertyChanged(nameof(YearText));
        NewHolidayDate = new DateTime(Year, 1, 1);
        await ReloadHolidaysAsync();
    }

    private async Task AddHolidayAsync()
    {
        try
        {
            // A cleared date falls back to today. After success only the name and movable flag are
            // reset, so the date stays for the next entry.
            await _holidays.SaveAsync(Guid.Empty, NewHolidayDate ?? DateTime.Today, NewHolidayName, NewHolidayIsMovable);
            NewHolidayName = string.Empty;
            NewHolidayIsMovable = false;
            await ReloadHolidaysAsync();
            Report("HrSettingsSaved");
        }
        catch (AppException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Enregistrement d'un jour férié");
            Report("UnexpectedError");
        }
    }

    private async Task DeleteHolidayAsync(PublicHolidayRowViewModel row)
    {
        // A null command parameter does nothing.
        if (row is null)
        {
            return;
        }
        try
        {
            // The delete call is handed to ConfirmedDeletion.AskAsync along with a message built
            // from the row's name and DateText. A false result leaves the list and the message
            // untouched.
            var confirmed = await ConfirmedDeletion.AskAsync(
                string.Format(Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["DeleteHolidayConfirmFormat"],
                    row.Name, row.DateText),
                () => _holidays.DeleteAsync(row.Id));
            if (!confirmed)
            {
                return; // Annulé : la ligne reste en place.
            }
            await ReloadHolidaysAsync();
            Report("HrSettingsSaved");
        }
        catch (AppException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Suppression d'un jour férié");
            Report("UnexpectedError");
        }
    }

    /// <summary>
    /// Every message here is a localization key, including AppException messages, and is looked up
    /// at the moment it is reported.
    /// </summary>
    private void Report(string key)
    {
        Message = Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
