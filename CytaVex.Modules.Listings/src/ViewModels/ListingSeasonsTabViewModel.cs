/*
 * Shows a listing's seasonal rate ranges as rows and lets the user add, edit or delete them.
 * BeginLoading in the constructor leads to OnLoadAsync, which fetches every season for the listing
 * id and rebuilds Rows. The editor opens in a sliding panel with a context holding the listing id,
 * the season being edited (null for a new one) and LoadAsync as a reload callback, and the list is
 * reloaded again when the panel closes. Deletion goes through a confirmation prompt; a failure is
 * logged and shown through Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Onglet « Saisons » de l'annonce. Gère les plages tarifaires saisonnières.
/// </summary>
public class ListingSeasonsTabViewModel : LazyLoadedViewModelBase
{
    private readonly IListingRateSeasonAppService _seasons;
    private readonly ListingDto _listing;

    public ListingSeasonsTabViewModel(IListingRateSeasonAppService seasons, ListingDto listing)
    {
        _seasons = seasons;
        _listing = listing;

        // Passing null makes the editor start on a new, empty season.
        NewSeasonCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditCommand = ReactiveCommand.CreateFromTask<SeasonRow>(row => OpenEditorAsync(row.Dto));
        DeleteCommand = ReactiveCommand.CreateFromTask<SeasonRow>(DeleteAsync);

        this.BeginLoading();
    }

    [Reactive] public List<SeasonRow> Rows { get; set; } = new();
    /// <summary>
    /// Computed rather than reactive, so LoadAsync raises its change by hand after Rows is
    /// replaced.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    /// <summary>Tarif à la nuit actuel de l'annonce.</summary>
    public string DefaultRateText => Money.Format(_listing.RentByDayPrice ?? 0m) + " " + LanguageLocalizer.Instance["PerNightShort"];

    [Reactive] public string? Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> NewSeasonCommand { get; }
    public ReactiveCommand<SeasonRow, Unit> EditCommand { get; }
    public ReactiveCommand<SeasonRow, Unit> DeleteCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await LoadAsync();
        this.Loaded(true);
    }

    private async Task LoadAsync()
    {
        var data = await _seasons.GetAllAsync(_listing.Id);
        // Replacing the list instead of filling it in place makes the [Reactive] setter notify the
        // view.
        Rows = data.Select(dto => new SeasonRow(dto)).ToList();
        this.RaisePropertyChanged(nameof(HasRows));
    }

    private async Task OpenEditorAsync(ListingRateSeasonDto? edit)
    {
        var viewModel = (AddEditSeasonViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditSeasonViewModel), new SeasonEditorContext(_listing.Id, edit, LoadAsync));

        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditSeasonViewModel>(viewModel, false, false, true, true);

        // Reloads after the panel closes whatever the editor did, because nothing tells this
        // method whether it saved.
        await LoadAsync();
    }

    private async Task DeleteAsync(SeasonRow? row)
    {
        // A command fired without a row does nothing.
        if (row is null) return;

        try
        {
            var ok = await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["DeleteSeasonConfirmFormat"], row.Name),
                () => _seasons.DeleteAsync(row.Id));
            if (!ok) return;
            // Reloads only when the prompt reports a confirmed deletion.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Suppression d'une saison");
            // The exception text is used as a localization key, so a service error that carries a
            // key shows translated.
            Message = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasMessage));
        }
    }
}
