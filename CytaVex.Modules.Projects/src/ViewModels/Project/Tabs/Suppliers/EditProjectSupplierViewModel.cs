/*
 * Backs a dialog that changes which supplier is linked to a project. LoadData fills SupplierList
 * from the supplier service while the busy indicator is on, and the dialog starts with the given
 * supplier selected. Saving updates the link only when the chosen supplier is not already among
 * the project's suppliers. Otherwise it sets the error flag and keeps the window open.
 */
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using cytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;

public class EditProjectSupplierViewModel : ViewModelBase
{
    #region Variables
    public Window window;
    [Reactive] public bool ErrorMessageVisible { get; set; }
    [Reactive] public ObservableCollection<GetSupplierDto> SupplierList { get; set; }
    [Reactive] public GetSupplierDto SelectedSupplier { get; set; }
    [Reactive] public GetProjectDto Project { get; set; }
    #endregion
    #region Constructor
    public EditProjectSupplierViewModel(GetProjectDto getProjectDto, GetSupplierDto getSupplierDto)
    {
        this.Project = getProjectDto;
        SelectedSupplier = getSupplierDto;
        SaveButtonCommand = ReactiveCommand.Create<Window>(SupplierLink);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        ErrorMessageVisible = false;
        LoadData();
    }
    #endregion
    #region Reactive Commands
    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public async void LoadData()
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        // Requests a single page of at most 1000 suppliers, so any beyond that are not listed.
        // SupplierList stays null if the call returns null.
        var suppliers = await ApplicationServiceProvider.SupplierAppService.GetAllAsync(new PagedSupplierResultRequestDto() { MaxResultCount = 1000 });
        if (suppliers != null)
            SupplierList = new ObservableCollection<GetSupplierDto>(suppliers.Items);

        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }
    private void CancelButton(Window window)
    {
        window.Close();
    }
    private async void SupplierLink(Window window)
    {
        var check = await ApplicationServiceProvider.SupplierAppService.GetProjectSuppliersAsync(Project.Id);
        // Zero matches on Id among the project's current suppliers means the choice is new. The
        // update then sends only the project and supplier ids.
        if (check.FindAll(a => a.Id == this.SelectedSupplier.Id).Count == 0)
        {
            var supplierProjecttdto = new EditSupplierProjectDto();
            supplierProjecttdto.ProjectId = this.Project.Id;
            supplierProjecttdto.SupplierId = this.SelectedSupplier.Id;
            await ApplicationServiceProvider.SupplierProjectAppService.UpdateAsync(supplierProjecttdto);
            // The window closes only after the update has finished, and it stays open if the
            // update throws.
            window.Close();
        }
        else
        {
            ErrorMessageVisible = true;
        }
    }
    #endregion

}
