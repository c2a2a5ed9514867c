/*
 * Confirmation window whose view model is built from the constructor's entity; pointer presses
 * drag it and a routed event closes it.
 */
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ConfirmAppartment : ReactiveWindow<ConfirmApartmentViewModel>
{
    public ConfirmAppartment(object entity)
    {
        InitializeComponent();
        // Set the ViewModel
        DataContext = new ConfirmApartmentViewModel(entity);
    }
    
    private void MoveWindow(object sender, PointerPressedEventArgs e)
    {
        // Starts a platform move-drag that follows the pressed pointer.
        BeginMoveDrag(e);
    }
    
    /// <summary>
    /// Closes this window, its own visual root.
    /// </summary>
    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        ((Window)VisualRoot).Close();
    }
    
}
