/*
 * Lists the company document templates in the UI language and opens sliding panels to create,
 * edit, reset or delete a template and to browse images. Each action that can change the list ends
 * with LoadData, which rebuilds the whole Documents collection rather than patching rows. Creating
 * a template is a two-step chain: the name-and-subject panel returns a key, and then the editor
 * opens for that key. Paging requests reload the full list in the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>One row of the company-document library; <c>State</c> is a display label.</summary>
public sealed class DocumentTemplateRowVm
{
    /// <summary>
    /// Identifies the template to the editor, reset and delete services.
    /// </summary>
    public string Key { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Module { get; init; } = string.Empty;

    public bool IsCustomised { get; init; }

    /// <summary>
    /// When true, this flag takes precedence over IsCustomised when State is chosen.
    /// </summary>
    public bool IsOwn { get; init; }

    /// <summary>
    /// Localized label picked in LoadData: own first, then customised, else shipped; for example,
    /// IsOwn and IsCustomised both true shows the own label.
    /// </summary>
    public string State { get; init; } = string.Empty;

    /// <summary>
    /// Short date text, left empty when the service gives no change date.
    /// </summary>
    public string ChangedOn { get; init; } = string.Empty;

    // Only a customised shipped template can be reset.
    public bool CanReset => IsCustomised && !IsOwn;
}

/// <summary>User page for the shipped best-practice documents: lists them, and opens the template designer.</summary>
public class PrintingTabViewModel : PagedListViewModelBase
{
    public PrintingTabViewModel()
    {
        Documents = new ObservableCollection<DocumentTemplateRowVm>();
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        await LoadData();
    }

    protected override Task LoadPageAsync()
    {
        return LoadData();
    }

    [Reactive] public ObservableCollection<DocumentTemplateRowVm> Documents { get; set; }

    /// <summary>
    /// Computed from Documents, so it only refreshes when LoadData raises its change after
    /// replacing the collection.
    /// </summary>
    public bool HasDocuments => Documents.Count > 0;

    public ReactiveCommand<Unit, Unit> RefreshCommand => ReactiveCommand.CreateFromTask(async () => await LoadData());

    public ReactiveCommand<DocumentTemplateRowVm, Unit> EditCommand => ReactiveCommand.CreateFromTask<DocumentTemplateRowVm>(OpenEditorAsync);

    public ReactiveCommand<DocumentTemplateRowVm, Unit> ResetCommand => ReactiveCommand.CreateFromTask<DocumentTemplateRowVm>(ResetAsync);

    public ReactiveCommand<Unit, Unit> ImagesCommand => ReactiveCommand.CreateFromTask(OpenImagesAsync);

    /// <summary>Opens a blank template then hands straight over to its editor; the list is refreshed once the new template exists.</summary>
    public ReactiveCommand<Unit, Unit> NewCommand => ReactiveCommand.CreateFromTask(CreateAsync);

    public ReactiveCommand<DocumentTemplateRowVm, Unit> DeleteCommand => ReactiveCommand.CreateFromTask<DocumentTemplateRowVm>(DeleteAsync);

    private async Task LoadData()
    {
        // Marks the page as loading and clears the previous error before the service call;
        // Loaded(true) runs at the end whether the call failed or not.
        Loaded(false);
        ClearLoadError();

        try
        {
            var templateService = ApplicationServiceProvider.CreatePerCallService<IDocumentTemplateService>();
            // The UI language picks the template language: "fr" gives French, and any other value
            // gives English.
            var rows = await templateService.GetAllAsync(LanguageLocalizer.Instance.Language == "fr" ? Language.French : Language.English);
            Documents = new ObservableCollection<DocumentTemplateRowVm>(rows.Select(row => new DocumentTemplateRowVm
            {
                Key = row.Key,
                Name = row.Name,
                Module = row.Module,
                IsCustomised = row.IsCustomised,
                IsOwn = row.IsOwn,
                State = LanguageLocalizer.Instance[row.IsOwn ? "TemplateOwn" : row.IsCustomised ? "TemplateCustomised" : "TemplateShipped"],
                ChangedOn = row.ChangedOn is DateTime changedOn ? FrenchTypography.ShortDate(changedOn) : string.Empty,
            }));
            // Raised by hand because HasDocuments has no notification of its own.
            this.RaisePropertyChanged(nameof(HasDocuments));
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key for the error that is shown.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        Loaded(true);
    }

    private async Task CreateAsync()
    {
        // The panel edits the name and subject only; once saved, the template exists and its own editor opens next.
        var panel = (NewCompanyDocumentViewModel)ApplicationServiceProvider.CreateInstance(typeof(NewCompanyDocumentViewModel));
        // Awaits the panel until it closes, after which CreatedKey tells whether a template was
        // made.
        await SlidingContentService.Instance.OpenSlidingContentAsync<NewCompanyDocumentViewModel>(panel, false, false);

        // Reloads even when the panel was closed without saving.
        await LoadData();

        // CreatedKey stays null when nothing was created, so no editor opens.
        if (panel.CreatedKey is string key)
        {
            // A minimal row carries only what the editor reads: the new key and the name typed in
            // the panel.
            await OpenEditorAsync(new DocumentTemplateRowVm { Key = key, Name = panel.Name, IsOwn = true });
            // Reloads again so that changes made in the editor show in the list.
            await LoadData();
        }
    }

    private async Task DeleteAsync(DocumentTemplateRowVm row)
    {
        // AskAsync runs the delete only after confirmation, and the list reloads only when it
        // reports success.
        var success = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["CompanyDocumentDeleteConfirmFormat"], row.Name),
            () =>
            {
                var templateService = ApplicationServiceProvider.CreatePerCallService<ICompanyDocumentService>();
                return templateService.DeleteAsync(row.Key);
            });

        if (success)
        {
            await LoadData();
        }
    }

    /// <summary>
    /// Static because it touches no list state; the image library is opened and awaited without a
    /// reload.
    /// </summary>
    private static async Task OpenImagesAsync()
    {
        var panel = (DocumentImageLibraryViewModel)ApplicationServiceProvider.CreateInstance(typeof(DocumentImageLibraryViewModel));
        await SlidingContentService.Instance.OpenSlidingContentAsync<DocumentImageLibraryViewModel>(panel, false, false);
    }

    private static async Task OpenEditorAsync(DocumentTemplateRowVm row)
    {
        // The editor receives the key and name as constructor arguments.
        var editor = (DocumentTemplateEditorViewModel)ApplicationServiceProvider.CreateInstance(typeof(DocumentTemplateEditorViewModel), row.Key, row.Name);
        await SlidingContentService.Instance.OpenSlidingContentAsync<DocumentTemplateEditorViewModel>(editor, false, true);
    }

    private async Task ResetAsync(DocumentTemplateRowVm row)
    {
        // Follows the same confirmation path as deletion but is flagged as a warning.
        var success = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["TemplateResetConfirmFormat"], row.Name),
            () =>
            {
                var templateService = ApplicationServiceProvider.CreatePerCallService<IDocumentTemplateService>();
                return templateService.ResetAsync(row.Key);
            },
            ConfirmationNature.Warning);

        if (success)
        {
            await LoadData();
        }
    }
}
