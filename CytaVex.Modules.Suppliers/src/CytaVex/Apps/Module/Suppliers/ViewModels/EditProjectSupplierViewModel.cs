/*
 * View model for a dialog that links a supplier to a project. The constructor stores the two
 * services and an optional preselected project and supplier, binds the Save and Cancel commands to
 * handlers that receive the dialog's window, and starts loading the supplier list without waiting
 * for it. Save requires both selections, checks for an existing link through IsLinkedAsync,
 * creates the link and closes the window. Errors from loading or saving become a modal alert over
 * the main window. ErrorMessageVisible is set to false only in the constructor and later raised
 * for a missing selection or an existing link.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects.Dtos;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers.ViewModels
{
    public class EditProjectSupplierViewModel : ViewModelBase
    {
        private readonly ISupplierAppService _supplierAppService;
        private readonly ISupplierProjectAppService _supplierProjectAppService;
        public Window window;

        public EditProjectSupplierViewModel(ISupplierAppService supplierAppService, ISupplierProjectAppService supplierProjectAppService, GetProjectDto? getProjectDto = null, GetSupplierDto? getSupplierDto = null)
        {
            _supplierAppService = supplierAppService;
            _supplierProjectAppService = supplierProjectAppService;
            Project = getProjectDto;
            SelectedSupplier = getSupplierDto;

            // Both commands take the Window as their parameter, so the view must pass its own
            // window; the handlers close that window.
            SaveButtonCommand = ReactiveCommand.Create<Window>(SupplierLink);
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);

            ErrorMessageVisible = false;
            // LoadData is async void, so the constructor returns before the fetch completes and
            // SupplierList stays null until then.
            LoadData();
        }
        #region Fields
        [Reactive]
        public bool ErrorMessageVisible { get; set; }

        [Reactive]
        public ObservableCollection<GetSupplierDto> SupplierList { get; set; }

        [Reactive]
        public GetSupplierDto? SelectedSupplier { get; set; }

        [Reactive]
        public GetProjectDto? Project { get; set; }

        #endregion

        #region Add Member
        public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

        public async void LoadData()
        {
            // The busy indicator is lowered in the finally block, so it also clears when the fetch
            // fails or the alert itself throws.
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            try
            {
                // A single request for at most 1000 suppliers; no further pages are requested.
                var s = await _supplierAppService.GetAllAsync(new PagedSupplierResultRequestDto { MaxResultCount = 1000 });
                // A null result leaves SupplierList as it was.
                if (s != null)
                {
                    SupplierList = new ObservableCollection<GetSupplierDto>(s.Items);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message);
            }
            finally
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
        }

        private void CancelButton(Window window)
        {
            window.Close();
        }

        /// <summary>
        /// Being async void, this handler returns to the command at its first await; exceptions
        /// inside the try are shown as alerts rather than reaching the caller.
        /// </summary>
        private async void SupplierLink(Window window)
        {
            // A missing project or supplier shows the inline error flag instead of calling the
            // services; the window stays open.
            if (Project == null || SelectedSupplier == null)
            {
                ErrorMessageVisible = true;
                return;
            }
            try
            {
                // Any existing link of the supplier counts as a duplicate. The create is then
                // skipped and the error flag is raised instead.
                if (!await IsLinkedAsync(_supplierAppService, Project.Id, SelectedSupplier.Id))
                {
                    var projectSupplierInput = new CreateSupplierProjectDto()
                    {
                        ProjectId = Project.Id,
                        SupplierId = SelectedSupplier!.Id
                    };

                    // The link is new, so it is created (an update needs a link that exists).
                    await _supplierProjectAppService.CreateAsync(projectSupplierInput);
                    // Closing only after the link is created keeps the dialog open when the call
                    // throws, so the alert can be shown over it.
                    window.Close();

                }
                else
                {
                    // With the error flag raised, the user can pick another supplier and save
                    // again without the dialog closing.
                    ErrorMessageVisible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Whether the supplier is already linked to the project (matched by supplier id); the
        /// project panel's link editor asks the same.
        /// </summary>
        internal static async Task<bool> IsLinkedAsync(ISupplierAppService supplierAppService, Guid projectId, Guid supplierId) =>
            (await supplierAppService.GetProjectSuppliersAsync(projectId)).Any(a => a.Id == supplierId);

        /// <summary>
        /// The alert needs a classic desktop lifetime; under any other lifetime, or none, the
        /// message is dropped without being shown.
        /// </summary>
        private static async Task ShowAlertAsync(string message)
        {
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (lifetime == null) return;

            var window = new AlertWindow
            {
                DataContext = new AlertWindowViewModel(message)
            };
            // The alert is modal to the main window, and awaiting it holds the caller until the
            // user closes it.
            await window.ShowDialog(lifetime.MainWindow);
        }
    }
}
