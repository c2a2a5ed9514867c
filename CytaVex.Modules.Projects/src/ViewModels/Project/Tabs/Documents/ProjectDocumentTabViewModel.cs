/*
 * Runs a project's documents tab: it lists the project's files and opens modal dialogs to add,
 * edit or delete them. After each dialog closes, the list is reloaded. LoadData must run first,
 * because it creates all four commands with the project id captured and then does the initial
 * load. Opening a file hands its stored Url to the operating system shell.
 */
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Modules.Projects.Views.Project.Tabs.Documents;
using cytaVex.Projects.Dtos;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using cytaVex.apps.MVVM.ViewModels;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using ReactiveUI;
using System.Reactive;
using Avalonia.Controls;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using System.Diagnostics;
using System.IO;
using cytaVex.Files;
using ReactiveUI.Fody.Helpers;
using File = cytaVex.Files.File;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Documents;

public class ProjectDocumentTabViewModel : ViewModelBase
{
    [Reactive]
    public ObservableCollection<File> FileList { get; set; }
    public async Task LoadData(Guid projectId)
    {
        // The parameter type is this view model itself, and the lambda ignores the value it is
        // given.
        UploadDocumentCommand = ReactiveCommand.CreateFromTask<ProjectDocumentTabViewModel>(async _ =>
        {
            await DoShowUploadFileDialog(projectId);
        });
        ShowEditFileCommand = ReactiveCommand.CreateFromTask<File>(async (file) =>
        {
            await DoShowEditFileDialog(file, projectId);
        });
        ShowDeleteFileCommand = ReactiveCommand.CreateFromTask<File>(async (file) =>
        {
            await DoShowDeleteFileDialog(file, projectId);
        });
        ShowFileCommand = ReactiveCommand.CreateFromTask<File>(async (file) =>
        {
            await DoShowFileDialog(file);
        });
        // The commands are assigned before loading, so they exist even if the load throws.
        await ApplyFilters(projectId);
    }
    public ReactiveCommand<ProjectDocumentTabViewModel, Unit> UploadDocumentCommand { get; set; }
    public ReactiveCommand<File, Unit> ShowEditFileCommand { get; set; }
    public ReactiveCommand<File, Unit> ShowDeleteFileCommand { get; set; }
    public ReactiveCommand<File, Unit> ShowFileCommand { get; set; }

    /// <summary>
    /// Replaces FileList with a new collection so the Reactive setter notifies the view of the
    /// reloaded files.
    /// </summary>
    private async Task ApplyFilters(Guid projectId)
    {
        var result = await ApplicationServiceProvider.FilesService.GetAllFileByProject(projectId);
        FileList = new ObservableCollection<File>(result);

    }
    

    /// <summary>
    /// Url is treated as a local path; if no file exists there, nothing happens and no message is
    /// shown.
    /// </summary>
    private async Task DoShowFileDialog(File file)
    {
        if (System.IO.File.Exists(file.Url))
        {
            // With UseShellExecute true, the operating system opens the path in the default
            // application for its extension.
            Process.Start(new ProcessStartInfo
            {
                FileName = file.Url,
                UseShellExecute = true
            });
        }
    }
    
    private async Task DoShowDeleteFileDialog(File file, Guid projectId)
    {
        var view = new DeleteDocumentFile(file);
        // Without a classic desktop lifetime there is no owner window, so the method returns
        // without showing the dialog or reloading.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
        // The list is reloaded after the dialog closes, whether or not anything was deleted.
        await view.ShowDialog<DeleteDocumentsViewModel>(desktop.MainWindow);
        await ApplyFilters(projectId);
    }
    
    private async Task DoShowEditFileDialog(File file, Guid projectId)
    {
        var view = new EditDocumentPage(file);

        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // After the edit dialog closes, the reload picks up any replaced file and its new Url.
        await view.ShowDialog<EditDocumentViewModel>(desktop.MainWindow);
        await ApplyFilters(projectId);

    }
    
    private async Task DoShowUploadFileDialog(Guid projectId)
    {
        var view = new AddDocumentPage(projectId);

        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // The add dialog gets only the project id; the reload afterwards shows whatever it stored.
        await view.ShowDialog<AddDocumentViewModel>(desktop.MainWindow);
        await ApplyFilters(projectId);


    }
}
