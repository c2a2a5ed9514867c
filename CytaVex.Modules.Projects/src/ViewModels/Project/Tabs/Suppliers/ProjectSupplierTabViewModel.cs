/*
 * Backs a project's supplier tab. It loads the project's suppliers into a bindable list, exposes
 * commands that open add and remove dialogs, and prints a supplier together with the company
 * settings. LoadData must run first, because it builds the add and remove commands around the
 * given project id and fills the list. Until then those two commands are null. After either dialog
 * closes with a null Tag, the list is reloaded from the supplier service.
 */
using cytaVex.apps.MVVM.Services.Printing;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.Services.Application;
using System.Windows.Input;
using cytaVex.Configuration.Dto;
using cytaVex.Modules.Projects.Views.Project.Tabs.Suppliers;
using cytaVex.Print;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Suppliers.Dtos;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;

public class ProjectSupplierTabViewModel : ViewModelBase
{
    private readonly IPrintService _printService;

    public ProjectSupplierTabViewModel(IPrintService printService)
    {
        _printService = printService;

        // Company settings are fetched anew on each execution and passed with the chosen supplier
        // to the print service, using the Save template for the supplier module.
        PrintSupplierCommand = ReactiveCommand.CreateFromTask(async (GetSupplierDto x) =>
        {
            CompanySettingDto companySettingDto = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();

            await _printService.Print(PrintTemplateType.Save, ModuleType.Supplier, x, companySettingDto);
        });
    }

    [Reactive]
    public ObservableCollection<GetSupplierDto> SupplierList { get; set; }

    /// <summary>
    /// 选择的供应商
    /// </summary>
    [Reactive]
    public GetSupplierDto? SelectedSupplier { get; set; }

    /// <summary>
    /// 添加供应商 命令
    /// </summary>
    public ReactiveCommand<Unit, Unit>? ShowAddSupplierCommand { get; set; }

    /// <summary>
    /// 解除
    /// </summary>
    public ReactiveCommand<GetSupplierDto, Unit>? ShowDeleteSupplierCommand { get; set; }

    /// <summary>
    /// 打印命令
    /// </summary>
    public ICommand PrintSupplierCommand { get; }

    public async Task LoadData(Guid projectId)
    {
        // Both commands capture projectId, so a later LoadData call replaces them with commands
        // bound to the new project.
        ShowAddSupplierCommand = ReactiveCommand.CreateFromTask(async _ =>
        {
            await DoShowAddSupplierDialogAsync(projectId);
        });
        
        ShowDeleteSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierDto>(async getSupplierDto =>
        {
            await DoShowDeleteSupplierDialogAsync(getSupplierDto, projectId);
        });

        await ApplyFilters(projectId);
    }
    
    private async Task DoShowDeleteSupplierDialogAsync(GetSupplierDto getSupplierDto, Guid projectId)
    {
        DeleteSupplier dialog = new(projectId, getSupplierDto);

        // The dialog is already created, but without a classic desktop lifetime there is no main
        // window to own it, so the method returns without showing it or reloading the list.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        await dialog.ShowDialog<DeleteSupplierViewModel>(lifetime!.MainWindow);

        // A null Tag after closing leads to a reload of the list; any non-null Tag goes to
        // OpenSupplier instead.
        if (dialog.Tag is null)
        {
            await ApplyFilters(projectId);
        }
        else
        {
            await OpenSupplier();
        }
    }
    
    private async Task DoShowAddSupplierDialogAsync(Guid projectId)
    {
        AddSupplier dialog = new(projectId);

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        // Same flow as the remove dialog: it is shown modally over the main window, and the list
        // is reloaded only when Tag is null.
        await dialog.ShowDialog<AddSupplierLinkViewModel>(lifetime!.MainWindow);

        if (dialog.Tag is null)
        {
            await ApplyFilters(projectId);
        }
        else
        {
            await OpenSupplier();
        }
    }

    private async Task ApplyFilters(Guid projectId)
    {
        var suppliers = await ApplicationServiceProvider.SupplierAppService.GetProjectSuppliersAsync(projectId);
        // A new collection is assigned rather than the existing one being updated; the [Reactive]
        // setter raises the change so bindings pick up the replacement.
        SupplierList = new ObservableCollection<GetSupplierDto>(suppliers);
    }

    private async Task OpenSupplier()
    {
    
    }
}
