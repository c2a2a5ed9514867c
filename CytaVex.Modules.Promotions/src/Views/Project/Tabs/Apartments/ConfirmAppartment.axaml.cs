/*
 * Dialog window that builds its view model for a given object, can be dragged by a pointer press,
 * and closes on a routed event.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ConfirmAppartment : ReactiveWindow<ConfirmApartmentViewModel>
{
    /// <summary>The XAML loader needs a parameterless constructor; the program opens the dialog with its unit.</summary>
    public ConfirmAppartment() => InitializeComponent();

    public ConfirmAppartment(object entity)
    {
        InitializeComponent();

        // The service provider constructs the view model with the entity as its constructor
        // argument; a result of another type makes the cast throw.
        this.DataContext = (ConfirmApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ConfirmApartmentViewModel), new object[] { entity });
    }

    /// <summary>
    /// Hands the pressed pointer to the platform so it moves the window.
    /// </summary>
    private void MoveWindow(object? sender, PointerPressedEventArgs e) => BeginMoveDrag(e);

    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        // For a top-level window the visual root is the window itself, so this closes this dialog.
        if (this.VisualRoot is Window w)
        {
            w.Close();
        }
    }
}
