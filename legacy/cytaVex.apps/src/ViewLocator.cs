/*
 * Maps each known view model to the page or view that displays it, for ReactiveUI's view
 * resolution. Every call builds a new page instance and sets its DataContext to the given view
 * model, so the page's bindings read from that instance. A view model type with no arm here makes
 * resolution throw instead of returning null.
 */
using System;
using cytaVex.Modules.Projects.ViewModels.Project;
using cytaVex.Modules.Projects.ViewModels.Project.Home;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;
using cytaVex.apps.Module.Clients.ViewModels;
using cytaVex.apps.Module.Suppliers.ViewModels;
using cytaVex.apps.ViewModels.Home;
using cytaVex.Modules.Agenda.ViewModels;
using cytaVex.Modules.Cashier.ViewModels;
using cytaVex.Modules.Projects.Views.Project;
using cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;
using cytaVex.Modules.Projects.Views.Project.Tabs.Locals;
using cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;
using cytaVex.Modules.Projects.Views.ProjectsList;
using cytaVex.Modules.Settings.ViewModels;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.apps.Module.Suppliers.Views;
using cytaVex.apps.Views.Home;
using cytaVex.Modules.Agenda.Views;
using cytaVex.Modules.Cashier.Views;
using cytaVex.Modules.Settings.Views;
using ReactiveUI;
using Splat;

namespace cytaVex.apps;

/// <summary>
/// IEnableLogger only marks the class so that Splat's logging extension methods can be called on
/// it.
/// </summary>
public class ViewLocator : IViewLocator, IEnableLogger
{
    /// <summary>
    /// Arms are tried from top to bottom and the first matching type wins, so a subclass of a
    /// listed view model must appear above its base to get its own page. A null view model matches
    /// no type pattern and reaches the throwing default arm, so ResolveView&lt;object&gt;(null)
    /// throws ArgumentOutOfRangeException naming viewModel.
    /// </summary>
    public IViewFor ResolveView<T>(T viewModel, string contract = null) =>
        viewModel switch
        {
            ProjectListViewModel context => new ProjectListPage { DataContext = context },
            DashboardViewModel context => new DashboardPage { DataContext = context },
            ClientListViewModel context => new ClientListPage { DataContext = context },
            CashierViewModel context => new CashierPage { DataContext = context },
            SupplierListViewModel context => new SupplierListPage { DataContext = context },
            AgendaViewModel context => new AgendaPage { DataContext = context },
            ProjectViewModel context => new ProjectPage { DataContext = context },
            ClientOverviewViewModel context => new ClientOverviewPage { DataContext = context },
            SupplierOverviewViewModel context => new SupplierOverviewPage { DataContext = context },
            SettingsViewModel context => new SettingsPage { DataContext = context },
            AddClientViewModel context => new AddClientPage { DataContext = context },
            AddProjectViewModel context => new AddProject { DataContext = context },
            AddCashierViewModel context => new AddCashierPage { DataContext = context },
            ApartmentViewModel context => new ApartmentView { DataContext = context },
            AddSupplierViewModel context => new AddSupplierPage { DataContext = context },
            ParkingViewModel context => new ParkingView { DataContext = context },
            LocalViewModel context => new LocalView { DataContext = context },
            CashierOverviewViewModel context => new CashierOverviewPage { DataContext = context },
            _ => throw new ArgumentOutOfRangeException(nameof(viewModel)),
        };
}
