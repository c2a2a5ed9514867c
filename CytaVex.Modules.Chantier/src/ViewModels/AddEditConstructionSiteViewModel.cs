/*
 * A sliding form that opens a construction site record from a name and notes. Confirm passes both
 * to the construction service's OpenSiteAsync; on success the result goes into Created and the
 * form closes itself. On failure the exception message is shown through the localizer. Close
 * dismisses the form without a result.
 */
namespace CytaVex.Modules.Chantier.ViewModels;

using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

/// <summary>
/// Formulaire d'ouverture d'une fiche chantier (nom + notes).
/// </summary>
public class AddEditConstructionSiteViewModel : ViewModelBase
{
    public AddEditConstructionSiteViewModel(IConstructionAppService construction)
    {
        // Start with empty strings rather than null for the bound fields.
        this.Name = string.Empty;
        this.Notes = string.Empty;
        this.ErrorMessage = string.Empty;
        this._construction = construction;

        this.ConfirmCommand = ReactiveCommand.CreateFromTask(this.ConfirmAsync);
        this.CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditConstructionSiteViewModel>());
    }

    public string Title => LanguageLocalizer.Instance["ConstructionSiteNew"];

    [Reactive] public string? Name { get; set; }

    [Reactive] public string? Notes { get; set; }

    [Reactive] public string? ErrorMessage { get; set; }

    /// <summary>
    /// A message made only of whitespace counts as no error.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(this.ErrorMessage);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>Fiche créée ; null tant qu'on n'a pas confirmé.</summary>
    public ConstructionSiteDto? Created { get; private set; }

    private readonly IConstructionAppService _construction;

    private async Task ConfirmAsync()
    {
        try
        {
            // Clears any message from a previous attempt.
            this.ErrorMessage = string.Empty;
            // Name and Notes are sent as entered, with no check here; a rejection ends up in the
            // catch block.
            this.Created = await this._construction.OpenSiteAsync(this.Name, this.Notes);
            // Closes with this instance, whose Created now holds the new record.
            SlidingContentService.Instance.CloseSlidingContent<AddEditConstructionSiteViewModel>(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as the localization key.
            this.ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            // HasError is computed, so its change is raised by hand.
            this.RaisePropertyChanged(nameof(this.HasError));
        }
    }
}
