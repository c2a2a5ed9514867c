namespace CytaVex.Modules.Chantier.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

/// <summary>
/// Demande d'ouverture du formulaire d'une phase : carrière, phase éditée
/// éventuelle et ordre proposé pour une nouvelle phase.
/// </summary>
public sealed record ConstructionPhaseEditorContext(
    CarrierRef? Site,
    ConstructionPhaseDto? Edit = null,
    int NextOrder = 1);

/// <summary>
/// Formulaire d'une phase de chantier.
/// </summary>
public class AddEditConstructionPhaseViewModel : ViewModelBase
{
    private readonly IConstructionAppService _construction;
    private readonly ConstructionPhaseEditorContext _context;

    public AddEditConstructionPhaseViewModel(
        IConstructionAppService construction,
        ConstructionPhaseEditorContext context)
    {
        this.Name = string.Empty;
        this.Error = string.Empty;
        _construction = construction;

        _context = context;
        this.SelectedSite = context.Site;

        // In edit mode every field is copied from the phase, and the order is never re-suggested.
        if (context.Edit is { } phase)
        {
            this.Name = phase.Name;
            this.Order = phase.Order;
            this.PlannedStart = phase.PlannedStart;
            this.PlannedEnd = phase.PlannedEnd;
            this.Weight = phase.Weight;
            this.IsOrderFrozen = phase.IsOrderFrozen;
        }
        else
        {
            // The suggested order stands until the site changes. Skip(1) drops the value
            // WhenAnyValue emits at once, so NextOrder is not overwritten on opening.
            this.Order = context.NextOrder;
            // À la création, l'ordre est recalculé dès que la carrière choisie change.
            this.WhenAnyValue(x => x.SelectedSite)
                .Skip(1)
                .Subscribe(__ => _ = this.SuggestOrderAsync());
        }

        this.ConfirmCommand = ReactiveCommand.CreateFromTask(this.ConfirmAsync);
        this.CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditConstructionPhaseViewModel>());
    }

    /// <summary>
    /// Faux en création, vrai en modification.
    /// </summary>
    public bool IsEdit => this._context.Edit is not null;

    /// <summary>
    /// Faux quand la carrière est imposée ou qu'une phase est modifiée :
    /// le sélecteur n'a pas à être affiché.
    /// </summary>
    public bool AsksForSite => this._context.Site is null && this._context.Edit is null;

    public string Title => LanguageLocalizer.Instance[this.IsEdit ? "PhaseEditConstruction" : "PhaseNewConstruction"];

    // La carrière de rattachement est choisie ici : rien ne porte encore le contexte.
    [Reactive] public CarrierRef? SelectedSite { get; set; }

    /// <summary>
    /// Propose l'ordre suivant le nombre de phases déjà présentes sur la carrière ;
    /// 1 en cas d'échec.
    /// </summary>
    private async Task SuggestOrderAsync()
    {
        // A cleared selection leaves the current order untouched.
        if (this.SelectedSite is not { } site)
        {
            return;
        }

        try
        {
            var phases = await this._construction.GetPhasesAsync(site);
            // A site left while its phases load keeps the order of the site chosen since.
            if (this.SelectedSite != site) return;
            // This is the next slot after the existing phases: three phases on the site give order
            // 4.
            this.Order = phases.Count + 1;
        }
        catch (Exception)
        {
            this.Order = 1;
        }
    }

    [Reactive] public string? Name { get; set; }

    [Reactive] public decimal Order { get; set; }

    [Reactive] public DateTime? PlannedStart { get; set; }

    [Reactive] public DateTime? PlannedEnd { get; set; }

    /// <summary>Poids de la phase.</summary>
    [Reactive] public decimal Weight { get; set; }

    // Vrai quand l'ordre n'est plus modifiable.
    [Reactive] public bool IsOrderFrozen { get; set; }

    public bool CanEditOrder => !this.IsOrderFrozen;

    [Reactive] public string Error { get; set; }

    public bool HasError => !string.IsNullOrEmpty(this.Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        // L'erreur s'affiche dans le formulaire.
        this.Error = string.Empty;

        if (this.SelectedSite is not { } site)
        {
            ShowError(LanguageLocalizer.Instance["ConstructionTaskNeedsSite"]);
            return;
        }
        if (string.IsNullOrWhiteSpace(this.Name))
        {
            ShowError(LanguageLocalizer.Instance["PhaseNeedsName"]);
            return;
        }

        try
        {
            // Nom et ordre, puis dates ; les poids seulement s'ils ont changé.
            var saved = await this._construction.SavePhaseAsync(this._context.Edit?.Id ?? Guid.Empty, site, this.Name.Trim(), (int)this.Order);
            // This uses the id returned by the first save, so a new phase gets its dates. The call
            // must follow SavePhaseAsync.
            await this._construction.SavePhasePlanningAsync(saved.Id, this.PlannedStart, this.PlannedEnd, (int)this.Order);

            // A new phase is compared against 0, so a weight left at 0 sends no weight call.
            if (this.Weight != (this._context.Edit?.Weight ?? 0))
            {
                await this._construction.SetPhaseWeightsAsync(site, new Dictionary<Guid, decimal> { [saved.Id] = this.Weight });
            }

            SlidingContentService.Instance.CloseSlidingContent<AddEditConstructionPhaseViewModel>(this);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void ShowError(string message)
    {
        this.Error = message;
        // HasError is computed and not watched by Fody, so its change is raised by hand for the
        // view to refresh.
        this.RaisePropertyChanged(nameof(this.HasError));
    }
}
