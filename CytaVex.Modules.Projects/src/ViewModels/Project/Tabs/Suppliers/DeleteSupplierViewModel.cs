/*
 * Backs a confirmation dialog that removes a supplier from a project. Deleting removes the
 * supplier-project link, then writes an outgoing cash entry for the supplier's recorded payment,
 * then closes the window; cancelling only closes it.
 */
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Projects;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using System;
using Abp.Dependency;
using System.Reactive;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;

public class DeleteSupplierViewModel : ViewModelBase
{
    #region Variables
    private IProjectAppService projectAppService;

    [Reactive] public GetSupplierDto Supplier { get; set; }
    [Reactive] public Guid ProjectId { get; set; }
    #endregion
    #region Constructor
    /// <summary>
    /// getSupplierDto defaults to null, but the delete command reads Supplier.Id and
    /// Supplier.Payment, so a supplier must be set before that command runs.
    /// </summary>
    public DeleteSupplierViewModel(Guid projectIdId, GetSupplierDto getSupplierDto = null, IScreen screen = null)
    {
        ProjectId = projectIdId;
        Supplier = getSupplierDto;

        projectAppService = IocManager.Instance.Resolve<IProjectAppService>();

        DeleteButtonCommand = ReactiveCommand.Create<Window>(DeleteProject);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);

    }
    #endregion
    #region Reactive Commands
    public IScreen HostScreen { get; }
    public ReactiveCommand<Window, Unit> DeleteButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    /// <summary>
    /// The steps are awaited in order, so the window stays open until both the unlink and the cash
    /// entry finish. If either call throws, the window is not closed.
    /// </summary>
    private async void DeleteProject(Window window)
    {
        await ApplicationServiceProvider.SupplierProjectAppService.DeleteSupplierProject(ProjectId, Supplier.Id);

        var cashier = new CreateCashierDto
        {
            Date = DateTime.Now,
            Amount = Supplier.Payment,
            CashierType = CashierType.Outgoings,
            ProjectId = ProjectId,
            EntityType = CashierEntityType.Supplier,
            TransactionType = TransactionType.Cash,
            EntityId = Supplier.Id
        };
        await ApplicationServiceProvider.CashierAppService.CreateAsync(cashier);

        window.Close();
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }
    #endregion

}
