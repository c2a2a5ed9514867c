/*
 * Code-behind for a ReactiveUI view of ClientSegmentsViewModel, whose two click handlers only
 * close the tag and bulk-action popups.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class ClientSegmentsPage : ReactiveUserControl<ClientSegmentsViewModel>
{
    public ClientSegmentsPage()
    {
        // Loads the markup and sets the TagPopup and BulkPopup fields that the handlers use.
        InitializeComponent();
    }

    private void OnTagsApplyClick(object sender, RoutedEventArgs e) => TagPopup.IsOpen = false;

    private void OnBulkApplyClick(object sender, RoutedEventArgs e) => BulkPopup.IsOpen = false;
}
