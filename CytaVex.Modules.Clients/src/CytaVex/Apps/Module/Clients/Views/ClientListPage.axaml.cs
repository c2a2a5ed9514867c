/*
 * Hosts the client list view and, while it is active, routes the view model's delete-dialog
 * interaction to the view model's own handler.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Helpers;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class ClientListPage : ReactiveUserControl<ClientListViewModel>
{
    public ClientListPage()
    {
        InitializeComponent();

        ViewActivation.WhenActivatedWith<ClientListViewModel>(this, (vm, d) =>
        {
            // The registration is passed to d so that it ends with the activation.
            d(vm.ShowDialogDelete.RegisterHandler(vm.DoShowDeleteDialogAsync));
        });
    }
}
