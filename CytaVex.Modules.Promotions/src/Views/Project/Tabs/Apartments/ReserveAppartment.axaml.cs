/*
 * Reservation dialog whose view model is built from the passed entity; it is also an IScreen with
 * its own router, and either button closes it, one first marking Tag.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ReserveAppartment : ReactiveWindow<ReserveApartmentViewModel>, IScreen
{
    public RoutingState Router { get; } = new RoutingState();

    /// <summary>The XAML loader needs a parameterless constructor; the program opens the dialog with its unit.</summary>
    public ReserveAppartment() => InitializeComponent();

    public ReserveAppartment(object entity)
    {
        InitializeComponent();

        // The service provider gets the entity as its constructor argument; the cast throws if
        // another type comes back.
        DataContext = (ReserveApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ReserveApartmentViewModel), new object[] { entity });
    }

    private void AddNewButtonClick(object sender,RoutedEventArgs e)
    {
        var window = this.VisualRoot as Avalonia.Controls.Window;

        // Tag is set before Close, so it reads "client" after this exit but not after CloseWindow.
        if(window!=null)
            window.Tag = "client";

        window?.Close();
    }
    private void MoveWindow(object sender, global::Avalonia.Input.PointerPressedEventArgs e)
    {
        // Drags the window from the pointer press.
        this.BeginMoveDrag(e);
    }
    private void CloseWindow(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        (this.VisualRoot as Avalonia.Controls.Window)?.Close();
    }
}
