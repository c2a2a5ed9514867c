/*
 * While the view is active, the view model's delete-dialog interaction is answered by the view
 * model's own dialog method.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Clients.ViewModels;
using cytaVex.apps.MVVM.Controls.ViewModels;
using ReactiveUI;

namespace cytaVex.apps.Module.Clients.Views;

public partial class ClientListPage : ReactiveUserControl<ClientListViewModel>
{
    public ClientListPage()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // Passing the registration to d removes the handler on deactivation, so handlers don't
            // pile up across activations.
            d(ViewModel!.ShowDialogDelete.RegisterHandler(ViewModel.DoShowDeleteDialogAsync));
        });
    }
}
