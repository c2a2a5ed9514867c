using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class ClientOverviewPage : ReactiveUserControl<ClientOverviewViewModel>
{
    public ClientOverviewPage()
    {
        // Loads the paired XAML; without it the page shows nothing.
        InitializeComponent();

        ViewActivation.WhenActivatedWith<ClientOverviewViewModel>(this, (vm, d) =>
        {
            // The record's delete asks first, over the window the record is shown in; disposed on
            // deactivation so re-activation does not stack handlers.
            d(vm.ShowDialogDelete.RegisterHandler(async interaction =>
                interaction.SetOutput(await new ConfirmationWindow { DataContext = interaction.Input }
                    .ShowDialog<ConfirmationViewModel?>((Window)TopLevel.GetTopLevel(this)!))));
        });
    }
}
