using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

/// <summary>
/// Asks before cancelling what it is given: the sale of an apartment, parking or premise, or one
/// scheduled payment (<see cref="CancelApartmentViewModel"/> tells them apart).
/// </summary>
public partial class CancelAppartment : ReactiveWindow<CancelApartmentViewModel>
{
    public CancelAppartment() => InitializeComponent();

    public CancelAppartment(object entity)
    {
        InitializeComponent();
        DataContext = ApplicationServiceProvider.CreateInstance(typeof(CancelApartmentViewModel), entity);
    }
}
