/*
 * Routes the view model's card-navigation requests to a window opened through the module root held
 * in DataContext.
 */
using CytaVex.Apps.MVVM.Components;
using CytaVex.Apps.MVVM.Components.DataGrid;
using CytaVex.Application.DTO;
using Avalonia.ReactiveUI;
using Avalonia.Input;
using Avalonia.Interactivity;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

public partial class CommissionsPage : ReactiveUserControl<CommissionsViewModel>
{
    /// <summary>
    /// A request is ignored when DataContext is not a module root.
    /// </summary>
    public CommissionsPage()
    {
        InitializeComponent();
        
        // Subscribe to navigation action from ViewModel so Main can open the card
        ViewModel!.Navigation.NavigateToCardAction = request =>
        {
            (DataContext as CytaVex.Apps.Sdk.IModuleRoot)?.ShowWindow(this, request.View, request.ViewModel);
        };
    }
}
