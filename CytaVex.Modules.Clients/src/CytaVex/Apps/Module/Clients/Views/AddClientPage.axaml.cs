/*
 * Builds the add-client view and, once it is activated with its view model, connects that view
 * model's delete-dialog interaction to the view model's own handler method.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.Module.Clients.ViewModels;
using ReactiveUI;
using ReactiveUI.Validation.Helpers;
using Avalonia.Controls;


namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddClientPage : ReactiveUserControl<AddClientViewModel>
{
    public AddClientPage()
    {
        InitializeComponent();
        
        ViewActivation.WhenActivatedWith<AddClientViewModel>(this, (vm, d) =>
        {
            d( vm.ShowDialogDelete.RegisterHandler(vm.DoShowDeleteDialogAsync));
        });

    }

    /// <summary>
    /// Each read of this property returns a newly constructed RoutingState.
    /// </summary>
    public RoutingState Router => new();
}
