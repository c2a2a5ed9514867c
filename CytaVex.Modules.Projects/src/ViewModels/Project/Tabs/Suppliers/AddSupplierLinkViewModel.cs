/*
 * Backs a dialog that links a supplier to a project and records a cash payment to that supplier.
 * The constructor starts fetching the project's total cost and the supplier list. Once the list
 * has loaded, typing into SearchSupplier refreshes up to ten matching names in SuppliersList, and
 * choosing a name through SelectedSearchSupplier turns it into SelectedSupplier. Amount is capped
 * at the project total once that total is known. Saving first checks the project's current
 * suppliers, then either creates the link and an outgoing cash entry or raises the error flag.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Suppliers.Dtos;
using cytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;

public class AddSupplierLinkViewModel : ViewModelBase
{
    #region Variables
    private string _searchsupplier;
    private string _selectedsearchsupplier;
    private decimal? _amount;
    public Window window;

    [Reactive] public ObservableCollection<string> SuppliersList { get; set; }
    /// <summary>
    /// Caps the entered amount at the project total. With a total of 500, setting 750 stores 500
    /// and raises the change. While the total is still null, any value is kept.
    /// </summary>
    public decimal? Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            if (value > ProjectTotalPrice && ProjectTotalPrice != null)
            {
                this.RaiseAndSetIfChanged(ref _amount, (decimal)ProjectTotalPrice);
            }
            else
                this.RaiseAndSetIfChanged(ref _amount, value);
        }
    }
    [Reactive] public List<SelectItemDto> SupplierList { get; set; }
    [Reactive] public ObservableCollection<SelectItemDto> FilteredSupplier { get; set; }
    [Reactive] public SelectItemDto SelectedSupplier { get; set; }
    [Reactive] public Guid ProjectId { get; set; }
    [Reactive] public bool ErrorMessageVisible { get; set; }
    [Reactive] public decimal? ProjectTotalPrice { get; set; }


    #endregion
    #region Constructor
    public AddSupplierLinkViewModel(Guid projectId, IScreen screen = null)
    {
        this.HostScreen = screen;
        ProjectId = projectId;
        // This call is not awaited, so ProjectTotalPrice stays null until it completes, and no
        // capping happens before then.
        FindProjectTotalCostAsync();

        SaveButtonCommand = ReactiveCommand.Create<Window>(SupplierLink);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);

        ErrorMessageVisible = false;
        SupplierList = new List<SelectItemDto>();
        FilteredSupplier = new ObservableCollection<SelectItemDto>();
        SuppliersList = new ObservableCollection<string>();

        // Applies a second cap after each Amount change. It writes the backing field directly,
        // which bypasses the setter, and raises the notification by hand.
        this.WhenAnyValue(x => x.Amount)
        .Subscribe(amount =>
        {
            if (amount != null && amount > ProjectTotalPrice && ProjectTotalPrice != null)
            {
                _amount = (decimal)ProjectTotalPrice;
                this.RaisePropertyChanged("Amount");
            }
        });
        // LoadData is async void, so the constructor returns before the supplier list arrives.
        LoadData();
    }
    #endregion
    #region Functions

    /// <summary>
    /// Each change of the search text rebuilds the suggestion list. Assigning the same value again
    /// does nothing.
    /// </summary>
    public string SearchSupplier
    {
        get => _searchsupplier;
        set
        {
            if (_searchsupplier != value)
            {
                _searchsupplier = value;
                FilterSupplier();
            }
        }
    }
    /// <summary>
    /// Assigning a new name tries to turn it into a selected supplier through SelectSupplier.
    /// </summary>
    public string SelectedSearchSupplier
    {
        get => _selectedsearchsupplier;
        set
        {
            if (_selectedsearchsupplier != value)
            {
                _selectedsearchsupplier = value;
                SelectSupplier(_selectedsearchsupplier);
            }
        }
    }
    /// <summary>
    /// Rebuilds SuppliersList on the UI thread at background priority, so the list changes after
    /// the setter has returned. With empty search text it shows the first ten suppliers; otherwise
    /// it shows the first ten whose name contains the text, ignoring case. Take(10) runs before
    /// duplicate names are skipped, so ten entries that include two equal names give nine
    /// suggestions.
    /// </summary>
    private void FilterSupplier()
    {
        try
        {
            Dispatcher.UIThread.Post(() =>
            {
                SuppliersList.Clear();
                if (String.IsNullOrEmpty(SearchSupplier))
                {
                    foreach (var supp in SupplierList.Take(10).ToList())
                    {
                        if (!SuppliersList.Any(x => x == supp.Name))
                        {
                            SuppliersList.Add(supp.Name);
                        }
                    }

                }
                else
                {
                    var contacts = SupplierList.Where(c => c.Name?.Contains(SearchSupplier, StringComparison.OrdinalIgnoreCase) == true);

                    if (contacts != null && contacts.Count() > 0)
                    {
                        foreach (var supp in contacts.Take(10).ToList())
                        {

                            if (!SuppliersList.Any(x => x == supp.Name))
                            {
                                SuppliersList.Add(supp.Name);
                            }


                        }
                    }

                }
            }, DispatcherPriority.Background);
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Matches the name ignoring case and takes the first supplier that has it. With no match or an
    /// empty name, SelectedSupplier keeps its value. Clearing SearchSupplier afterwards makes
    /// FilterSupplier show the first ten suppliers again. Any exception thrown here is caught and
    /// discarded.
    /// </summary>
    private void SelectSupplier(string Name)
    {
        try
        {
            if (!String.IsNullOrEmpty(Name))
            {
                var contacts = SupplierList.Where(c => c.Name.ToLower() == Name.ToLower());

                if (contacts != null && contacts.Count() > 0)
                {
                    SelectedSupplier = contacts.FirstOrDefault();

                    SearchSupplier = string.Empty;
                }
            }

        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// After the list arrives, fills both suggestion collections: FilteredSupplier with the first
    /// ten entries and SuppliersList with their names.
    /// </summary>
    public async void LoadData()
    {
        SupplierList = await ApplicationServiceProvider.SupplierAppService.GetShortSuppliersListAsync();
        FilterSuppliers(string.Empty);
        FilterSupplier();

    }
    /// <summary>
    /// Storing the total switches on the capping in the Amount setter and in the constructor's
    /// subscription.
    /// </summary>
    private async Task FindProjectTotalCostAsync()
    {
        var result = await ApplicationServiceProvider.ProjectAppService.GetTotalCostOfProjectByIdAsync(ProjectId);
        ProjectTotalPrice = result;
    }
    #endregion
    #region Reactive Commands
    public IScreen HostScreen { get; }
    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    private void CancelButton(Window window)
    {
        window.Close();
    }
    /// <summary>
    /// Does nothing when no supplier is selected. The busy indicator stays on for the whole check
    /// and is turned off on both branches.
    /// </summary>
    private async void SupplierLink(Window window)
    {
        if (SelectedSupplier == null)
            return;
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

        // The project's current suppliers decide whether the selection is new. A supplier that is
        // already linked only sets ErrorMessageVisible and leaves the window open.
        var suppliers = await ApplicationServiceProvider.SupplierAppService.GetProjectSuppliersAsync(ProjectId);

        if (suppliers.All(a => a.Id != SelectedSupplier.Id))
        {
            // The window closes before the link and the payment are created, so those save calls
            // run after the dialog is gone.
            window.Close();
            var supplierProjecttdto = new CreateSupplierProjectDto
            {
                ProjectId = ProjectId,
                SupplierId = SelectedSupplier.Id
            };
            await ApplicationServiceProvider.SupplierProjectAppService.CreateAsync(supplierProjecttdto);
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Create", "Supplier.Supplier");

            // Records Amount as an outgoing cash payment to the newly linked supplier, dated now.
            var cashier = new CreateCashierDto
            {
                Date = DateTime.Now,
                Amount = Amount,
                CashierType = CashierType.Outgoings,
                ProjectId = ProjectId,
                EntityType = CashierEntityType.Supplier,
                TransactionType = TransactionType.Cash,
                EntityId = SelectedSupplier.Id
            };
            await ApplicationServiceProvider.CashierAppService.CreateAsync(cashier);

            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Create", "Cash.Supplier Payment");
        }
        else
        {
            ErrorMessageVisible = true;
        }
        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);

    }
    #endregion
    #region Methods
    /// <summary>
    /// Fills FilteredSupplier with up to ten suppliers whose name contains the text, ignoring case,
    /// or with the first ten when the text is empty. Only a non-empty text with a match also sets
    /// SelectedSupplier to the first match, so the empty-text call from LoadData leaves the
    /// selection alone.
    /// </summary>
    private void FilterSuppliers(string text)
    {
        FilteredSupplier.Clear();

        IEnumerable<SelectItemDto> filteredSuppliers;
        if (!string.IsNullOrEmpty(text))
        {
            filteredSuppliers = SupplierList.Where(s => s.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);

        }
        else
        {
            var currencies = SupplierList;

            filteredSuppliers = currencies;
        }
        foreach (var supp in filteredSuppliers.Take(10).ToList())
        {
            FilteredSupplier.Add(supp);
        }

        if (FilteredSupplier.Count > 0 && !string.IsNullOrEmpty(text))
        {
            SelectedSupplier = FilteredSupplier.FirstOrDefault();
        }
    }

    #endregion

}
