/*
 * Backs a confirmation dialog that deletes one stored document. The File given to the constructor
 * is kept, and only its Id is sent to the files service. The Window arriving as a command
 * parameter is the dialog itself, which closes after a successful delete or on cancel. The shared
 * busy indicator is raised for the call and cleared on both the success and the failure path.
 */
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using cytaVex.apps.MVVM.Services;
using Abp.Application.Services.Dto;
using cytaVex.Files;
using System;
using cytaVex.apps.MVVM.ViewModels;
using System.Reactive;
using cytaVex.Files.Dtos;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Application;
using Abp.Notifications;


namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class DeleteDocumentsViewModel : ViewModelBase
{
    private readonly File selectedFile;
    private string _name = null!;
    private string _password = null!;

    public DeleteDocumentsViewModel(File getFileDto)
    {
        DeleteButtonCommand = ReactiveCommand.Create<Window>(DeleteProject);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        selectedFile = getFileDto;
    }

    [Reactive]
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    [Reactive]
    public string Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }

    public IScreen HostScreen { get; }

    public ReactiveCommand<Window, Unit> DeleteButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    /// <summary>
    /// On failure the method returns early, which leaves the dialog open and writes no audit entry.
    /// The audit log is recorded only after the delete call has completed.
    /// </summary>
    private async void DeleteProject(Window window)
    {
        try
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            // The service takes the key wrapped in an EntityDto<Guid>, not a bare Guid.
            await ApplicationServiceProvider.FilesService.DeleteAsync(new EntityDto<Guid>(selectedFile.Id));
            window.Close();
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
        catch (Exception)
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            return;
        }

        ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Document", "Document.Document.Service");
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }
}
