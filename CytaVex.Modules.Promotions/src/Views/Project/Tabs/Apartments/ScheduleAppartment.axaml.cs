/*
 * Window whose view model is created through the application service provider from the client
 * apartment passed to the constructor.
 */
using System;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Projects.Dtos;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments
{
    public partial class ScheduleAppartment : ReactiveWindow<ScheduleApartmentViewModel>
    {
        public ScheduleAppartment(ClientApartmentDto clientApartment)
        {
            InitializeComponent();
            this.WhenActivated((Action<IDisposable> disposables) => { });
            // The apartment goes in as the view model's constructor argument, and the cast throws
            // if the created object has another type.
            DataContext = (ScheduleApartmentViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(ScheduleApartmentViewModel), new object[] { clientApartment });
        }
    }
}
