/*
 * Backs a supplier detail page. The constructor wires commands for uploading documents, editing,
 * deleting, going back and closing, maps the selected tab index to a Tab value, and starts
 * loading. Loading fetches the supplier again by Id, then its projects, then its files. Editing
 * reloads only when the sliding panel returns a result. Deleting removes the project links, cash
 * records and the supplier, and then closes the page. The constructor reads
 * existingSupplier.CompanyName, so passing a null supplier throws there.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Dependency;
using AutoMapper;
using cytaVex.Suppliers;
using cytaVex.Repositories.Projects.Dto;
using cytaVex.apps.MVVM.Models;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.Module.Suppliers.Models;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.Module.Suppliers.ViewModels;

public class SupplierOverviewViewModel : ViewModelBase, IRoutableViewModel
{
    [Reactive] public string FullName { get; set; }


    [Reactive] public string Title { get; set; }

    [Reactive] public SupplierLocal SupplierLocal { get; set; }

    [Reactive] public Supplier Supplier { get; set; }

    [Reactive] public ObservableCollection<GetAllProjectsDto> ProjectsList { get; set; }

    [Reactive] public ObservableCollection<File> FileList { get; set; }

    private readonly IMapper _mapper;


    private readonly ISupplierAppService supplierAppService;

    /// <summary>
    /// Each read takes the first five characters of a newly generated GUID, so the segment changes
    /// from one read to the next.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    [Reactive] public Tab CurrentTab { get; set; }
    [Reactive] public int SelectedTabIndex { get; set; }

    public Interaction<AddDocumentViewModel, AddDocumentViewModel> ShowDialog { get; }

    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowDialogDelete { get; }
    public Interaction<AddSupplierViewModel, AddSupplierViewModel> ShowCreateDialog { get; }
    public IScreen HostScreen { get; }

    public SupplierOverviewViewModel(Supplier existingSupplier = null, IScreen screen = null)
    {
        supplierAppService = IocManager.Instance.Resolve<ISupplierAppService>();
        Supplier = existingSupplier;
        HostScreen = screen;

        ShowDialog = new Interaction<AddDocumentViewModel, AddDocumentViewModel>();
        ShowCreateDialog = new Interaction<AddSupplierViewModel, AddSupplierViewModel>();
        ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();

        // The dialog gets the constructor's existingSupplier, not the Supplier property that
        // LoadData replaces with a freshly fetched object.
        UploadDocumentCommand = ReactiveCommand.CreateFromTask(async x =>
        {
            var vm = new AddDocumentViewModel(existingSupplier);
            await ShowDialog.Handle(vm);
        });
        EditSupplierCommand = ReactiveCommand.CreateFromTask(async c =>
        {
            // Edit targets the current Supplier.Id. A null result from the sliding panel skips the
            // reload.
            var view = new AddSupplierViewModel(Supplier.Id){PageName = "EditSupplier"};
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(view, false);
            if (result is null) return;
            LoadData();
        });

        DeleteSupplierCommand = ReactiveCommand.CreateFromTask(async c =>
        {
            // The dialog receives DeleteSupplier as a callback. The page closes only if the
            // dialog's IsDeleted is true once the interaction handler finishes.
            var vm = new DeleteWindowViewModel(() =>  DeleteSupplier(Supplier));
            await ShowDialogDelete.Handle(vm);
            if(vm.IsDeleted)  await ClosePage();
            
        });
        GoBackCommand = ReactiveCommand.CreateFromTask(ExecuteGoBackCommand);
        ClosePageCommand = ReactiveCommand.CreateFromTask(ClosePage);
        // A null CompanyName becomes an empty string. Title is not set here; only
        // UpdateExistingClientData sets it.
        FullName = existingSupplier.CompanyName ?? "";

        // WhenAnyValue emits the current value when subscribed, so CurrentTab starts as Preview
        // for the default index 0. Any index outside 0 to 3 also falls back to Preview.
        this.WhenAnyValue(x => x.SelectedTabIndex).Subscribe(_ =>
        {
            switch (SelectedTabIndex)
            {
                case 0:
                    CurrentTab = Tab.Preview;
                    break;
                case 1:
                    CurrentTab = Tab.Documents;
                    break;
                case 2:
                    CurrentTab = Tab.History;
                    break;
                case 3:
                    CurrentTab = Tab.Deal;
                    break;
                default:
                    CurrentTab = Tab.Preview;
                    break;
            }
        });

        LoadData();
    }

    /// <summary>
    /// Replaces Supplier with the fetched record and sets Title from its CompanyName, turning null
    /// into an empty string.
    /// </summary>
    private async Task UpdateExistingClientData(Guid id)
    {
        Supplier = await ApplicationServiceProvider.SupplierAppService.GetByIdAsync(id);
        Title = Supplier.CompanyName ?? "";
    }


    public ReactiveCommand<Unit, Unit> UploadDocumentCommand { get; }
    public ReactiveCommand<Unit, Unit> EditSupplierCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSupplierCommand { get; }
    public ReactiveCommand<Unit, Unit> GoBackCommand { get; }
    public ReactiveCommand<Unit, Unit> ClosePageCommand { get; }

    /// <summary>
    /// Because this is async void, the constructor and the edit command continue without waiting
    /// for it. Any exception in the supplier or project fetch skips the remaining steps, and the
    /// catch only clears the busy flag.
    /// </summary>
    private async void LoadData()
    {
        try
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            

            Supplier = await ApplicationServiceProvider.SupplierAppService.GetByIdAsync(Supplier.Id);

            var result =
                await ApplicationServiceProvider.ProjectAppService.GetSupplierProjectsAsync(Supplier.Id);
            ProjectsList = new ObservableCollection<GetAllProjectsDto>(result);


            // This call is not awaited, so the busy flag below is cleared while the file fetch may
            // still be running.
            GetAllDocumentsBySupplier();
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
        catch (Exception)
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    /// <summary>
    /// A failed fetch is swallowed by the empty catch, which leaves FileList as it was.
    /// </summary>
    public async void GetAllDocumentsBySupplier()
    {
        try
        {
            var t = await ApplicationServiceProvider.FilesService.GetAllFileBySupplier(Supplier.Id);
            FileList = new ObservableCollection<File>(t);
        }
        catch (Exception)
        {
        }
    }

    private async Task ExecuteGoBackCommand()
    {
        // Navigates back on the router of the screen passed to the constructor.
        await HostScreen!.Router.NavigateBack.Execute();
    }


    /// <summary>
    /// Each removal is awaited before the next one starts, so the supplier record is deleted only
    /// after its project links and cash records are gone.
    /// </summary>
    private async Task DeleteSupplier(Supplier supplier)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

        await ApplicationServiceProvider.SupplierProjectAppService
            .RemovedSupplierProjectsBySupplierIdAsync(supplier.Id);
        await ApplicationServiceProvider.CashierAppService.RemovedSupplierCashByClientIdAsync(supplier.Id);
        await ApplicationServiceProvider.SupplierAppService.DeleteAsync(new EntityDto<Guid>(supplier.Id));

        // The suppliers list is told to update only after the project links, cash records and the
        // supplier itself have been removed.
        ServiceNotifications.Instance.RaiseSuppliersListUpdate();
        ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Supplier", "Supplier.Supplier.Service");

        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }
    

    /// <summary>
    /// Contains no await, so it completes synchronously and removes this view model's sliding
    /// content.
    /// </summary>
    private async Task ClosePage()
    {
        SlidingContentService.Instance.CloseSlidingContent(this);
    }
}
