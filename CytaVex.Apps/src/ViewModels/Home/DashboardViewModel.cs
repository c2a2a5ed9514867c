using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Apps.Startup;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.ViewModels.Home;

/// <summary>
/// The menu's "Home": the widgets the modules contribute (<see cref="ModuleCatalog.DashboardContributions"/>),
/// in their order, those the user's role may see. A widget that cannot be built is logged and
/// left out, so one module's fault never empties the dashboard.
/// </summary>
public class DashboardViewModel : ViewModelBase, IRoutableViewModel
{
    public DashboardViewModel(IScreen hostScreen) : this(hostScreen, AppBootstrapper.Modules.DashboardContributions)
    {
    }

    internal DashboardViewModel(IScreen hostScreen, IEnumerable<DashboardContribution> contributions)
    {
        HostScreen = hostScreen;
        ToggleCustomizeCommand = ReactiveCommand.Create(() => { IsCustomizing = !IsCustomizing; });

        foreach (var contribution in contributions.OrderBy(contribution => contribution.Order))
        {
            if (contribution.RequiredPermission is not null && !PermissionConverter.CheckPermission(contribution.RequiredPermission))
                continue;
            try
            {
                // A widget that navigates takes the host screen; the others are built from services alone.
                var takesScreen = contribution.WidgetViewModelType.GetConstructors()
                    .Any(constructor => constructor.GetParameters().Any(parameter => parameter.ParameterType == typeof(IScreen)));
                var widget = takesScreen
                    ? ApplicationServiceProvider.CreateInstance(contribution.WidgetViewModelType, hostScreen)
                    : ApplicationServiceProvider.CreateInstance(contribution.WidgetViewModelType);
                if (widget is IConditionalWidget { IsAvailable: false }) continue;
                Widgets.Add(new DashboardWidget(widget, contribution.MinHeight));
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Dashboard widget {Widget} could not be built", contribution.WidgetViewModelType.Name);
            }
        }
    }

    public ObservableCollection<DashboardWidget> Widgets { get; } = new();

    /// <summary>While true the widgets show their resize grips.</summary>
    [Reactive] public bool IsCustomizing { get; set; }

    public ReactiveCommand<Unit, Unit> ToggleCustomizeCommand { get; }

    public string UrlPathSegment => "home";

    public IScreen HostScreen { get; }
}
