/*
 * The project's documents tab. LoadData records the project id and fetches its files. Upload,
 * delete and rename each call IFilesService and then reload the list with that same id. LoadData
 * must therefore have run first, or new files are tagged with Guid.Empty.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Files;
using File = CytaVex.Files.File;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Documents;

/// <summary>
/// The documents of a programme: the files kept for it, newest first, which can be added, opened,
/// renamed and deleted.
/// </summary>
public class ProjectDocumentTabViewModel : LazyLoadedViewModelBase
{
    private readonly IFilesService _filesService;
    /// <summary>
    /// Set by LoadData and reused by every command; Guid.Empty until then.
    /// </summary>
    private Guid _projectId;

    public ProjectDocumentTabViewModel(IFilesService filesService)
    {
        _filesService = filesService;
        UploadDocumentCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Works only under a classic desktop lifetime that has a main window; anywhere else
            // the command does nothing.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
                return;
            var picked = await TopLevel.GetTopLevel(owner)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = true });
            foreach (var item in picked)
            {
                // Each picked file is read fully into memory and added on its own, so the list
                // reloads once per file.
                await using var stream = await item.OpenReadAsync();
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                await AddDocumentAsync(item.Name, buffer.ToArray());
            }
        });
        ShowFileCommand = ReactiveCommand.CreateFromTask<File>(async file => { await _filesService.OpenFileById(file.Id); });
        ShowDeleteFileCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            await _filesService.DeleteFile(file.Id);
            await LoadData(_projectId);
        });
        ShowEditFileCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            // Sends the file as passed in, with its edited name, then reloads the list.
            await _filesService.UpdateAsync(file);
            await LoadData(_projectId);
        });
    }

    [Reactive] public ObservableCollection<File> FileList { get; set; } = [];

    /// <summary>
    /// Computed, so LoadData raises it by hand after replacing FileList.
    /// </summary>
    public bool HasFiles => FileList.Count > 0;

    public ReactiveCommand<Unit, Unit> UploadDocumentCommand { get; }
    public ReactiveCommand<File, Unit> ShowFileCommand { get; }
    public ReactiveCommand<File, Unit> ShowDeleteFileCommand { get; }
    public ReactiveCommand<File, Unit> ShowEditFileCommand { get; }

    /// <summary>Keeps a file for the programme, then shows the list again.</summary>
    public async Task AddDocumentAsync(string fileName, byte[] content)
    {
        // The upload creates the file unattached. The second call saves the Projects module and
        // this project's id on it.
        var file = await _filesService.UploadFile(fileName, content);
        file.Module = Module.Projects;
        file.ModuleId = _projectId;
        await _filesService.UpdateAsync(file);
        await LoadData(_projectId);
    }

    /// <summary>
    /// The id is stored before the load runs, so later command calls reuse it.
    /// </summary>
    public Task LoadData(Guid projectId)
    {
        _projectId = projectId;
        return WhileLoadingAsync(async () =>
        {
            FileList = new ObservableCollection<File>(await _filesService.GetAllFileByProject(projectId));
            this.RaisePropertyChanged(nameof(HasFiles));
        });
    }
}
