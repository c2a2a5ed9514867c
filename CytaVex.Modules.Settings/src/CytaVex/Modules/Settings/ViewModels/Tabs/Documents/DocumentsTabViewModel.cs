/*
 * Lists the settings module's files and wires upload, edit, open and delete commands to them.
 * Upload and edit open AddEditDocumentViewModel in the sliding panel and reload only when it
 * returns a result. Delete reloads after a confirmed deletion, and open leaves the list alone.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using File = CytaVex.Files.File;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Documents;

/// <summary>
/// The company's reference documents (files of the Settings module): list, upload, open, edit
/// and delete.
/// </summary>
public class DocumentsTabViewModel : LazyLoadedViewModelBase
{
    private readonly IFilesService _filesService;

    public DocumentsTabViewModel(IFilesService filesService)
    {
        _filesService = filesService;
        // Upload uses the constructor that takes the Settings module and null, while edit passes
        // the chosen file.
        UploadDocumentCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await EditAsync(new AddEditDocumentViewModel(Module.Settings, null));
        });
        EditDocumentCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            await EditAsync(new AddEditDocumentViewModel(file));
        });
        OpenDocumentCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            await _filesService.OpenFileById(file.Id);
        });
        DeleteDocumentCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            // The list is reloaded only when the helper returns true.
            if (await DocumentDeletion.ConfirmAndDeleteAsync(file))
                await GetAllDocuments();
        });
        BeginLoading();
    }

    protected override Task OnLoadAsync() => GetAllDocuments();

    [Reactive] public ObservableCollection<File> FileList { get; set; } = [];

    public bool HasFiles => FileList.Count > 0;

    public ReactiveCommand<Unit, Unit> UploadDocumentCommand { get; }

    public ReactiveCommand<File, Unit> EditDocumentCommand { get; }

    public ReactiveCommand<File, Unit> OpenDocumentCommand { get; }

    public ReactiveCommand<File, Unit> DeleteDocumentCommand { get; }

    /// <summary>Reloads the list; the view calls it after its own dialogs close.</summary>
    public async Task GetAllDocuments()
    {
        // Replaces the whole collection, so the view rebinds; HasFiles is computed, so its
        // notification is raised here.
        FileList = new ObservableCollection<File>(await _filesService.GetAllSettingsFile());
        this.RaisePropertyChanged(nameof(HasFiles));
    }

    /// <summary>The list is reloaded only when the panel returns a saved document.</summary>
    private async Task EditAsync(AddEditDocumentViewModel panel)
    {
        // A null result from the panel leaves the list untouched.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(panel) != null)
            await GetAllDocuments();
    }
}
