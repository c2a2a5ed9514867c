using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Print.Documents;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>Name + subject step for a fresh scratch company document, shown on the in-shell sliding panel.</summary>
public class NewCompanyDocumentViewModel : LazyLoadedViewModelBase
{
    public NewCompanyDocumentViewModel()
    {
        Name = string.Empty;
        Subjects = new ObservableCollection<DocumentSubjectRow>();
        BeginLoading();
    }

    [Reactive] public string Name { get; set; }

    [Reactive] public ObservableCollection<DocumentSubjectRow> Subjects { get; set; }

    [Reactive] public DocumentSubjectRow? SelectedSubject { get; set; }

    /// <summary>Set once a template has been created, left null while the panel is still just editing — the caller decides
    /// how to act on a creation (opening the template editor), rather than the panel doing so itself.</summary>
    public string? CreatedKey { get; private set; }

    /// <summary>Loads the subject list once the panel is shown.</summary>
    protected override Task OnLoadAsync()
    {
        var service = ApplicationServiceProvider.CreatePerCallService<ICompanyDocumentService>();
        // The UI language "fr" selects French subjects; every other language falls back to
        // English.
        IReadOnlyList<DocumentSubjectRow> subjects = service.Subjects(LanguageLocalizer.Instance.Language == "fr" ? Enums.Language.French : Enums.Language.English);
        // A new collection is assigned rather than filled in place, so the Reactive property
        // raises a change for the bound list.
        Subjects = [.. subjects];
        return Task.CompletedTask;
    }

    public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(CreateAsync);

    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<NewCompanyDocumentViewModel>(null));

    private async Task CreateAsync()
    {
        // A subject is required; an empty name is passed on to the service unchecked here.
        if (SelectedSubject is null)
        {
            DisplayError(LanguageLocalizer.Instance["CompanyDocumentSubjectRequired"]);
            return;
        }

        try
        {
            var service = ApplicationServiceProvider.CreatePerCallService<ICompanyDocumentService>();
            // CreatedKey is set before the panel closes, so the caller sees it once its open call
            // returns.
            CreatedKey = await service.CreateAsync(Name, SelectedSubject.Key);
            // Only this path leaves CreatedKey set; CloseCommand closes with it still null, which
            // tells the caller nothing was created.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localisation key, and the panel stays open for
            // another try.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
