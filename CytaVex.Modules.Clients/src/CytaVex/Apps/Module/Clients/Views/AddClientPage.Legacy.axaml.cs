/*
 * Connects the add-client view to its view model so that, while the view is active,
 * delete-confirmation requests are answered by the view model's own dialog method.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using AutoMapper;
using Avalonia.Controls.Primitives;
using Avalonia.Svg;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using cytaVex.apps.MVVM.Controls.ViewModels;

using cytaVex.apps.Module.Clients.ViewModels;
using Avalonia;
using Avalonia.Threading;
using System.Transactions;


namespace cytaVex.apps.Module.Clients.Views;

public partial class AddClientPage : ReactiveUserControl<AddClientViewModel>
{
    public AddClientPage()
    {
        InitializeComponent();
        this.WhenActivated(d=> 
        { 
            // Handing the registration to d disposes it on deactivation, so handlers don't pile up
            // across activations.
            d(ViewModel.ShowDialogDelete.RegisterHandler(ViewModel.DoShowDeleteDialogAsync)); 
        });
    }

    /// <summary>
    /// Each read builds a new RoutingState, so no navigation history carries over between reads.
    /// </summary>
    public RoutingState Router => new RoutingState(null);

}
