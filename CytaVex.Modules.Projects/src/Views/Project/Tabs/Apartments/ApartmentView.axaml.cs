/*
 * Code-behind for a ReactiveUI view of ApartmentViewModel: a pointer-release handler opens
 * SearchClientPopup and a click handler closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Input;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    public ApartmentView()
    {
        this.InitializeComponent();
    }

    private void OnSearchedClientSelectClick(object? sender, RoutedEventArgs e)
    {
        SearchClientPopup.Close();
    }
    
    private void SearchClientTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // A release while the popup is already showing does nothing, so Open is only called on a
        // closed popup.
        if (SearchClientPopup.IsOpen)
        {
            return;
        }
        SearchClientPopup.Open();
    }
}
