/*
 * Routable host view model that keeps the screen and selected tab index, and builds the
 * transaction management tab from the same cashier service, print service and screen it receives.
 */
using cytaVex.apps.MVVM.Services.Printing;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Cashiers;
using cytaVex.Modules.Cashier.ViewModels.Tabs;

namespace cytaVex.Modules.Cashier.ViewModels;

public class CashierViewModel : ViewModelBase, IRoutableViewModel
{
    public CashierViewModel(ICashierAppService cashierAppService, IPrintService printService, IScreen? screen = null, int selectedTabIndex = 0)
    {
        HostScreen = screen;
        SelectedTabIndex = selectedTabIndex;
        TransactionManagementTabVm = new TransactionManagementTabViewModel(cashierAppService, printService, screen);
        
    }

    /// <summary>
    /// Five hexadecimal characters from a fresh GUID, giving each instance its own short random
    /// segment.
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString()[..5];

    public IScreen? HostScreen { get; }  
    
    [Reactive] public int SelectedTabIndex { get; set; }
 
    [Reactive] public TransactionManagementTabViewModel TransactionManagementTabVm { get; set; }
}
