/*
 * Backs a confirmation dialog that deletes one stored file record. The constructor captures the
 * file and wires two commands that each take the dialog window as their parameter. The delete
 * command shows the busy indicator, awaits deletion by the file's Id, closes the window, clears
 * the busy state and writes an audit entry. The cancel command only closes the window.
 */
using System;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using Avalonia.Controls;
using ReactiveUI.Fody.Helpers;
using File = cytaVex.Files.File;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.Models.Notification;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using System.Reactive.Linq;
using cytaVex.Authorization;
using cytaVex.Files;
using cytaVex.Files.Dtos;

namespace cytaVex.apps.Module.Suppliers.ViewModels;

public class DeleteDocumentsViewModel : ViewModelBase
{
    private IClassicDesktopStyleApplicationLifetime? desktop;
    private  readonly LogInManager? _logInManager;
    private readonly File selectedFile;
    public DeleteDocumentsViewModel(File getFileDto)
    {
        
        DeleteButtonCommand = ReactiveCommand.Create<Window>(DeleteSupplier);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        selectedFile = getFileDto;
    }
    public string? Name { get; set; }
    public string? Password{ get; set; }
    public IScreen? HostScreen { get;  }
    public ReactiveCommand<Window, Unit> DeleteButtonCommand {get;}
    public ReactiveCommand<Window, Unit> CancelButtonCommand {get;}

    private async void DeleteSupplier(Window window)
    {
        try
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            // Only the Id is sent, wrapped in an EntityDto; no other field of the selected file is
            // used.
            await ApplicationServiceProvider.FilesService.DeleteAsync(new EntityDto<Guid>(selectedFile.Id));
            // The window closes only after the delete call completes, so a failed delete leaves
            // the dialog open.
            window.Close();
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            // The audit entry is written only after a successful delete.
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Document",
                "Document.Document.Service");
        }
        catch (Exception)
        {
            // On any failure the busy state is cleared so the UI is not left blocked, the window
            // stays open and no audit entry is written.
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }
}
