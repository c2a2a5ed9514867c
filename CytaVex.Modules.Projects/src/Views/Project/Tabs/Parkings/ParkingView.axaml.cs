/*
 * Avalonia code-behind for the parking tab, bound to ParkingViewModel; releasing the pointer on
 * the client search box opens the search popup, and choosing a found client closes it.
 */
using Abp.Dependency;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Input;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    public ParkingView()
    {
        InitializeComponent();
    }

    private void OnSearchedClientSelectClick(object sender, RoutedEventArgs e)
    {
        SearchClientPopup.Close();
    }

    private void SearchClientTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // An already open popup is left as it is rather than opened again.
        if (SearchClientPopup.IsOpen)
        {
            return;
        }
    
        SearchClientPopup.Open();
    }
}
