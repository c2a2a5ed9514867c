/*
 * Backs a confirmation dialog that detaches one supplier from one project. Both commands take the
 * dialog Window as their parameter so they can close it. The delete command passes the stored
 * project and supplier ids to the supplier-project service and closes the window on success. On
 * failure it shows the exception message in a modal alert owned by the desktop main window.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Suppliers.SupplierProjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

public class DeleteSupplierViewModel : ViewModelBase
{
    [Reactive] public GetSupplierDto Supplier { get; set; }
    [Reactive] public Guid ProjectId { get; set; }
    public IScreen HostScreen { get; }
    private readonly IProjectAppService projectAppService;
    private readonly ISupplierProjectAppService _supplierProjectAppService;

    public DeleteSupplierViewModel(IProjectAppService projectAppService, ISupplierProjectAppService supplierProjectAppService, Guid projectIdId, GetSupplierDto? getSupplierDto = null, IScreen ? screen = null) 
    {
        ProjectId = projectIdId;
        Supplier = getSupplierDto;
        this.projectAppService = projectAppService;
        this._supplierProjectAppService = supplierProjectAppService;

        // Built from a task, so the command cannot run again while a detach call is still being
        // awaited.
        DeleteButtonCommand = ReactiveCommand.CreateFromTask<Window>(DeleteProject);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
    }
    
    public ReactiveCommand<Window, Unit> DeleteButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    private async Task DeleteProject(Window window)
    {
        // A missing supplier or an empty id closes the dialog without calling the service; for
        // example, a null Supplier detaches nothing.
        if (Supplier == null || Supplier.Id == Guid.Empty || ProjectId == Guid.Empty)
        {
            window.Close();
            return;
        }
        try
        {
            await _supplierProjectAppService.DetachSupplierFromProject(ProjectId, Supplier.Id);
            // Reached only if the awaited call did not throw, so on failure the dialog stays open
            // behind the alert.
            window.Close();
        }
        catch (Exception e)
        {
            // Outside a classic desktop lifetime there is no main window to own the alert, so the
            // error is dropped silently.
            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return;
            }

            var alertWindow = new AlertWindow();
            alertWindow.DataContext = new AlertWindowViewModel(e.Message);
            await alertWindow.ShowDialog(lifetime.MainWindow); 
        }
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }
}
