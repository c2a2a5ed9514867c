/*
 * Shows a ReactiveUI window for one client apartment, building its view model from the given
 * apartment record after the markup is loaded.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Projects.Dtos;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ScheduleAppartment : ReactiveWindow<ScheduleApartmentViewModel>
{
    public ScheduleAppartment(ClientApartmentDto clientApartment)
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {

        });

        // ReactiveWindow keeps DataContext and ViewModel in sync, so this also sets the window's
        // ViewModel.
        DataContext = new ScheduleApartmentViewModel(clientApartment);
    }
}
